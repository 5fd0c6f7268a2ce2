/*
 * Holds state between password-reset steps; Clear wipes the email and verification code but keeps
 * the chosen Action.
 */
namespace BrilaNor.Core.Services;

public class ResetPasswordPayload : IResetPasswordPayload
{
    public PasswordAction Action { get; set; }
    public string EmailAddress { get; set; }
    public string VerificationCode { get; set; }

    public void Clear()
    {
        EmailAddress = null;
        VerificationCode = null;
    }
}
