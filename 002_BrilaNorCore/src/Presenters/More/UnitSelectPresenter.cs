/*
 * Lets the user choose metric or imperial units. Populate builds the two options and marks one
 * selected from the app setting. UnitSelected moves the selection and stores the choice under
 * USER_PREFERRED_UNIT.
 */
using System.Collections.Generic;
using BrilaNor.Core.Models;
using BrilaNor.Core.Services.Users;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;

namespace BrilaNor.Core.Presenters.More;

public class UnitSelectPresenter
{
    private readonly IUnitSelectView view;
    private readonly IAppSettings appSettings;

    public UnitSelectPresenter(IUnitSelectView view)
        : this(view, CoreIocContainer.Resolve<IAppSettings>())
    {
    }

    public UnitSelectPresenter(IUnitSelectView view, IAppSettings appSettings)
    {
        this.view = view;
        this.appSettings = appSettings;
    }

    /// <summary>
    /// Empty until Populate runs. Calling UnitSelected before that still stores the setting but
    /// shows an empty list.
    /// </summary>
    private List<UnitSelectItem> Settings { get; set; } = new();

    public void UnitSelected(UnitSelectItem selectedItem)
    {
        foreach (var settingItem in Settings)
        {
            // The item whose UnitType matches is selected and every other item is cleared.
            settingItem.Selected = settingItem.UnitType == selectedItem.UnitType;
        }

        switch (selectedItem.UnitType)
        {
            case UnitTypes.Metric:
                // The stored value is METRIC or IMPERIAL; any other unit type writes nothing.
                appSettings.SetValue("USER_PREFERRED_UNIT", "METRIC");
                break;

            case UnitTypes.Imperial:
                appSettings.SetValue("USER_PREFERRED_UNIT", "IMPERIAL");
                break;
        }

        view.OnUpdateView(Settings);
    }

    public void Populate()
    {
        // Clearing first stops repeated Populate calls from adding duplicate items.
        Settings.Clear();
        Settings.Add(new UnitSelectItem
        {
            Title = TK.More.Metric, Selected = appSettings.UseMetricUnit, UnitType = UnitTypes.Metric
        });
        Settings.Add(new UnitSelectItem
        {
            Title = TK.More.Imperial, Selected = !appSettings.UseMetricUnit, UnitType = UnitTypes.Imperial
        });
        view.OnUpdateView(Settings);
    }
}
