// Stand-in for the framework's Core layer (Helpers, Extensions, Attributes, Resources, Exceptions),
// which no registry serves. Only the members the Identity module calls are here.
using System.ComponentModel.DataAnnotations;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace SeldeLia.DevKit.Core.Helpers
{
    /// <summary>
    /// Outcome of a command or query: a value, or the error messages that stopped it.
    /// </summary>
    public class Result
    {
        protected Result(bool isSuccess, IReadOnlyList<string> errors)
        {
            IsSuccess = isSuccess;
            Errors = errors;
        }

        public bool IsSuccess { get; }
        public IReadOnlyList<string> Errors { get; }

        public static Result<T> Success<T>(T value) => new(true, [], value);
        public static Result<T> Failure<T>(IEnumerable<string> errors) => new(false, errors.ToList(), default);
        public static Result<T> Failure<T>(string error) => new(false, [error], default);
    }

    public class Result<T> : Result
    {
        internal Result(bool isSuccess, IReadOnlyList<string> errors, T? value) : base(isSuccess, errors)
        {
            Value = value;
        }

        public T? Value { get; }
    }

    public class CommandResult
    {
        private CommandResult(string message, string entityId)
        {
            Message = message;
            EntityId = entityId;
        }

        public string Message { get; }
        public string EntityId { get; }

        public static CommandResult Create(string message, string entityId) => new(message, entityId);
    }

    public class QueryOptions
    {
        public QueryOptions(bool asNoTracking)
        {
            AsNoTracking = asNoTracking;
        }

        public bool AsNoTracking { get; }
    }

    public enum SortOrder
    {
        Ascending,
        Descending,
    }

    /// <summary>
    /// Random strings and digit codes from a cryptographic generator.
    /// </summary>
    public static class RandomDataGenerator
    {
        private const string LETTERS_AND_DIGITS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        public static string GetRandomString(int length) =>
            new(RandomNumberGenerator.GetItems<char>(LETTERS_AND_DIGITS, length));

        public static string GetRandomNumber(int digits) =>
            new(RandomNumberGenerator.GetItems<char>("0123456789", digits));
    }
}

namespace SeldeLia.DevKit.Core.Extensions
{
    public static class StringExtensions
    {
        public static bool IsNullOrEmptyOrWhiteSpace(this string? value) => string.IsNullOrWhiteSpace(value);
    }
}

namespace SeldeLia.DevKit.Core.Attributes
{
    /// <summary>
    /// Marks a property whose value must not be written to logs.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class DoNotLogAttribute : Attribute { }

    /// <summary>
    /// Null passes; Required is what rejects a missing value.
    /// </summary>
    public class ValidateEmailAttribute : ValidationAttribute
    {
        private static readonly Regex _email = new(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public override bool IsValid(object? value) => value is null || value is string s && _email.IsMatch(s);
    }

    /// <summary>
    /// A mobile number: an optional leading plus and 10 to 15 digits.
    /// </summary>
    public class ValidateMobileAttribute : ValidationAttribute
    {
        private static readonly Regex _mobile = new(@"^\+?[0-9]{10,15}$");

        public override bool IsValid(object? value) => value is null || value is string s && _mobile.IsMatch(s);
    }

    public class ValidateEmailOrMobileAttribute : ValidationAttribute
    {
        public override bool IsValid(object? value) =>
            new ValidateEmailAttribute().IsValid(value) || new ValidateMobileAttribute().IsValid(value);
    }
}

namespace SeldeLia.DevKit.Core.Resources
{
    /// <summary>
    /// Shared messages; {0} is the field's display name.
    /// </summary>
    public static class CoreResource
    {
        public static string Required => "The {0} field is required.";
        public static string Invalid => "The {0} is not valid.";
        public static string Invalid_Mobile_Or_Email => "The {0} must be a valid e-mail address or mobile number.";
        public static string ALready_Exists => "The {0} already exists.";
        public static string Not_Found => "The {0} '{1}' was not found.";
    }
}

namespace SeldeLia.DevKit.Core.Exceptions
{
    /// <summary>
    /// A value put into a message: the text of a resource, or plain text as given.
    /// </summary>
    public class MessagePlaceholder
    {
        private MessagePlaceholder(string text)
        {
            Text = text;
        }

        public string Text { get; }

        /// <summary>
        /// Looks the name up in the resource type; a name that is not a key is kept as it is.
        /// </summary>
        public static MessagePlaceholder CreateResource(string name, Type resourceType) =>
            new(ResourceText.Get(name, resourceType) ?? name);

        public static MessagePlaceholder CreatePlainText(string text) => new(text);
    }

    public static class ResourceText
    {
        /// <summary>
        /// The value of the resource type's public static string property of that name, if any.
        /// </summary>
        public static string? Get(string key, Type resourceType) =>
            resourceType.GetProperty(key, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)?.GetValue(null) as string;
    }
}
