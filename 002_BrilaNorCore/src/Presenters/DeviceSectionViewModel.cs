/*
 * View models for device info sections: each section has localized title and footer texts and a
 * list of rows. Each row has a localized label, a plain value, a hint, a row type, a
 * default-device flag and a callback that takes a string.
 */
using System;
using System.Collections.Generic;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters
{
    public class DeviceSectionViewModel
    {
        public XString TitleText { get; set; }

        public XString FooterText { get; set; }

        public string AutomationId { get; set; }

        public List<DeviceInfoViewModel> Rows { get; set; }
    }

    public class DeviceInfoViewModel
    {
        public XString TextLeft { get; set; }

        public string TextRight { get; set; }

        public XString HintText { get; set; }

        public string AutomationId { get; set; }

        public Action<string> OnInputCompletedAction { get; set; }

        public DeviceInfoRowType RowType { get; set; }

        public bool IsDefaultDevice { get; set; }
    }
}
