/*
 * Implements password hashing by passing each call straight to the injected encryption service.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.Infrastructure
{
    internal class PasswordService : IPasswordService
    {
        private readonly IEncryptionService _encryptionService;


        public PasswordService(IEncryptionService encryptionService)
        {
            _encryptionService = encryptionService;
        }


        /// <summary>
        /// The same salt given to CreatePasswordSalt's result must be stored and passed again here,
        /// or the hash cannot be reproduced for comparison.
        /// </summary>
        public string CreatePasswordHash(string password, string salt)
        {
            return _encryptionService.CreateHash(password, salt);
        }

        public string CreatePasswordSalt(int size)
        {
            return _encryptionService.CreateSalt(size);
        }
    }
}
