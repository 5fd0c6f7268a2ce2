using System;

namespace BrilaNor.XNative.Droid.Viewholders
{
    /// <summary>
    /// Flags can be combined, for example Description | LeftImage = 12. Values 1 and 2 are not
    /// used: HasArrowButton is the right image (the arrow) and SubTextExists the description.
    /// </summary>
    [Flags]
    public enum TitleAndDescriptionCellConfiguration
    {
        Default = 0, // Default stands for nothing present
        Description = 4,
        LeftImage = 8,
        RightImage = 16,
        HasArrowButton = RightImage,
        SubTextExists = Description,
        SubTextExistsNoArrowButton = Description
    }
}
