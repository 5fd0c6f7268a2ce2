/*
 * Two static string values used as additional file type names.
 */
namespace BrilaNor.Core.Models;

public static class AdditionalFileTypes
{
	public static string? BraretoReferenceImage = "brareto_reference_image";
	public static string? BrilaNorInfo = "brilanor_info";
}
