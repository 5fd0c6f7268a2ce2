/*
 * Download metadata for a route template, with IsValid requiring a non-null URL and ETag and a
 * ContentLength above zero.
 */
using System;

namespace BrilaNor.Core.Models;

public class RouteTemplateMetadata
{
	public int ContentLength { get; set; }
	public string ETag { get; set; }
	public Uri URL { get; set; }
}

public static class Validator
{
	public static bool IsValid(this RouteTemplateMetadata metadata)
	{
		return 
			metadata.URL != null && 
			metadata.ETag != null && 
			metadata.ContentLength > 0;
	}
}
