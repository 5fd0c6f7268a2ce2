/*
 * Help center section records and the response wrapper that lists them.
 */
using System.Collections.Generic;

namespace BrilaNor.Core.Models;

public class Section
{
    public long Id { get; set; }
    public string Name { get; set; }
}

public class SectionResponse
{
    public List<Section> Sections { get; set; }
}
