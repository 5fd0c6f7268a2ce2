/*
 * A setting kept as a string key paired with a string value.
 */
namespace BrilaNor.Core.Models.SQLite;

public interface ISQLiteSetting
{
    string Key { get; set; }
    string Value { get; set; }
}
