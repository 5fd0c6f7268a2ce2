/*
 * Holds a username together with identity, access and refresh token strings.
 */
namespace BrilaNor.Core.Models.Interfaces;

public interface IAuthCredentials
{
	public string Username { get; set; }

	public string IdentityToken { get; set; }

	public string AccessToken { get; set; }

	public string RefreshToken { get; set; }
}
