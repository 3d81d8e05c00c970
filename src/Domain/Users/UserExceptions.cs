/*
 * Factory methods that build, but do not throw, a DomainException for each user and OTP rule, so
 * the caller decides where to throw. Field-level failures reuse the shared Required, Invalid and
 * ALready_Exists messages from CoreResource. They fill the placeholder with the field's name from
 * IdentityResource. Rule-specific failures use their own IdentityResource message key, and a few
 * add a plain-text value.
 */
using SeldeLia.DevKit.Core.Exceptions;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Identity.Resources;
using CoreResource = SeldeLia.DevKit.Core.Resources.CoreResource;

namespace SeldeLia.DevKit.Identity.Domain.Users
{
    internal static class UserExceptions
    {
        public static DomainException EmailIsRequired()
        {
            // The message key and the resource type passed with it go together; the placeholder
            // names which field the generic Required text is about.
            return new DomainException("Required", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Email, typeof(IdentityResource))
            });
        }

        public static DomainException NameIsRequired()
        {
            return new DomainException("Required", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.Name, typeof(IdentityResource))
            });
        }

        public static DomainException EmailIsNotValid()
        {
            return new DomainException("Invalid", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Email, typeof(IdentityResource))
            });
        }

        public static DomainException MobileIsNotValid()
        {
            return new DomainException("Invalid", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Mobile, typeof(IdentityResource))
            });
        }

        public static DomainException MobileMustBeUnique()
        {
            // The mobile and email uniqueness errors share the ALready_Exists key and differ only
            // in the field placeholder.
            return new DomainException("ALready_Exists", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Mobile, typeof(IdentityResource))
            });
        }

        public static DomainException EmailMustBeUnique()
        {
            return new DomainException("ALready_Exists", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Email, typeof(IdentityResource))
            });
        }

        public static DomainException PasswordIsRequired()
        {
            return new DomainException("Required", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.User_Password, typeof(IdentityResource))
            });
        }

        public static DomainException InvalidPassword()
        {
            // No placeholder: the whole message comes from the User_Password_Is_Wrong entry in
            // IdentityResource.
            return new DomainException("User_Password_Is_Wrong", typeof(IdentityResource));
        }

        /// <summary>
        /// Otp_Contact and Otp_Password name the OTP fields, not the user's own email or password
        /// fields.
        /// </summary>
        public static DomainException OtpContactIsRequired()
        {
            return new DomainException("Required", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.Otp_Contact, typeof(IdentityResource))
            });
        }

        public static DomainException OtpContactIsWrong(string contact)
        {
            // Uses a plain-text placeholder so the contact value itself appears in the message
            // instead of a resource lookup.
            return new DomainException("Otp_Contact_Is_Wrong", typeof(IdentityResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreatePlainText(contact),
            });
        }

        public static DomainException OtpPasswordIsRequired()
        {
            return new DomainException("Required", typeof(CoreResource), new List<MessagePlaceholder>
            {
                MessagePlaceholder.CreateResource(IdentityResource.Otp_Password, typeof(IdentityResource))
            });
        }

        public static DomainException InvalidOtp()
        {
            return new DomainException("Otp_Is_Invalid", typeof(IdentityResource));
        }

        public static DomainException OtpHasBeenUsed()
        {
            return new DomainException("Otp_Has_Been_Used", typeof(IdentityResource));
        }

        public static DomainException OtpHasExpired()
        {
            return new DomainException("Otp_Has_Expired", typeof(IdentityResource));
        }

        /// <summary>
        /// Like the other rule-specific errors around it, this one carries only an IdentityResource
        /// key and no placeholders.
        /// </summary>
        public static DomainException UserCanNotHaveMoreThanOneActiveOtpPerType()
        {
            return new DomainException("User_Already_Has_An_Active_Otp", typeof(IdentityResource));
        }

        public static DomainException ActiveOtpNotFound()
        {
            return new DomainException("Active_Otp_Not_Found", typeof(IdentityResource));
        }

        public static DomainException UserIsLockedOut()
        {
            return new DomainException("User_Is_Locked_Out", typeof(IdentityResource));
        }

        public static DomainException UserIsBanned()
        {
            return new DomainException("User_Is_Banned", typeof(IdentityResource));
        }

        public static DomainException PasswordLengthIsLessThanRequired(int minLength)
        {
            // The minimum length is passed as plain text, so a minLength of 8 becomes the
            // placeholder "8"; this one uses collection-expression syntax where the others build a
            // List.
            return new DomainException("Password_Length_Is_Less_Than_Required", typeof(IdentityResource),
            [
                MessagePlaceholder.CreatePlainText(minLength.ToString())
            ]);
        }
    }
}
