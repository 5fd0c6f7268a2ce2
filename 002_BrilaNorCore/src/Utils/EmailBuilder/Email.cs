/*
 * Carries a built email: its title, its HTML body, and attachment folders keyed by file name.
 */
using System.Collections.Generic;
namespace BrilaNor.Core.Utils.EmailBuilder
{
    public class Email
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public Dictionary<string, string> Attachments { get; set; }
    }
}
