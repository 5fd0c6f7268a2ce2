/*
 * Enum helpers: one reads a value's serialization name, the other gives a short display code for
 * an angular orientation.
 */
using System.Linq;
using BrilaNor.Core.Models.AssetModels;
using System.Runtime.Serialization;

namespace BrilaNor.Core.Extensions
{
    public static class EnumExtensions
    {
        /// <summary>
        /// Finds the member named by the value's ToString and returns its EnumMember Value. It
        /// returns null when no such member exists or the member has no EnumMember attribute.
        /// </summary>
        public static string GetEnumMemberAttrValue<T>(this T enumVal)
        {
            return typeof(T).GetMember(enumVal.ToString())
                .FirstOrDefault()?
                .GetCustomAttributes(false)
                .OfType<EnumMemberAttribute>()
                .FirstOrDefault()?.Value;
        }

        /// <summary>
        /// Maps each orientation to a one- or three-letter code; any unlisted value yields an empty
        /// string.
        /// </summary>
        public static string GetAngularOrientationDisplayValue(this AssetModel.AngularOrientation orientation)
        {
            string angOri = "";
            switch (orientation)
            {
                case AssetModel.AngularOrientation.Axial:
                    angOri = "A";
                    break;
                case AssetModel.AngularOrientation.Horizontal:
                    angOri = "H";
                    break;
                case AssetModel.AngularOrientation.Vertical:
                    angOri = "V";
                    break;
                case AssetModel.AngularOrientation.Radial:
                    angOri = "R";
                    break;
                case AssetModel.AngularOrientation.Radial90:
                    angOri = "R90";
                    break;
            }

            return angOri;
        }
    }
}
