/*
 * Holds the email, verification code and PasswordAction for a password flow, plus a Clear method.
 * PasswordAction distinguishes an initial set from a reset.
 */
namespace BrilaNor.Core.Services
{
    public enum PasswordAction
    {
        InitialSet,
        Reset
    }

    public interface IResetPasswordPayload
    {
        string EmailAddress { get; set; }
        string VerificationCode { get; set; }
        PasswordAction Action { get; set; }
        void Clear();
    }
}
