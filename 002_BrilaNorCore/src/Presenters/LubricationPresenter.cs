/*
 * Drives the screen for a single lubrication point on a route. Init loads the point and its latest
 * recorded amount, starts the grease gun with the amount still to dispense, and fills the view.
 * The amount can change in two ways: typed input, or readings streamed from the grease gun. Each
 * save replaces the point's latest measurement with a new numeric one. Navigation is allowed only
 * after initialization, and never while the user is editing or a save is running.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrilaNor.Core.Api;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services;
using BrilaNor.Core.Services.AssetImage;
using BrilaNor.Core.Services.AssetImage.Cache;
using BrilaNor.Core.TinyIoC;
using BrilaNor.Core.Utils;
using BrilaNor.Core.Utils.ErrorHandling;
using static BrilaNor.Core.Utils.TK.Points;
using Sensor.Sensors.TLGB20.TLGB20Models;

namespace BrilaNor.Core.Presenters;

public class LubricationPresenter : NodePresenter
{
    private readonly ILubricationView view;
    
    /// <summary>
    /// The recorded amount is the base that live grease gun totals are added to.
    /// </summary>
    private INumericValueMeasurement latestMeasurement;
    private INode lubricationPoint;
    private string lubricantUnit;

    private readonly GreaseGunV2Presenter greaseGunPresenter;

    private bool isInitialized = false;
    private bool isEditing = false;
    private bool isSaving = false;

    /// <summary>
    /// The grease gun total since the last Done, added to latestMeasurement for display and saving.
    /// </summary>
    private double lubeAmountInProgress = 0;

    public LubricationPresenter(ILubricationView view) : base(view)
    {
        greaseGunPresenter = new GreaseGunV2Presenter(this, view);
        this.view = view;
    }

    public async Task Init()
    {
        // Navigation stays off until Init sets isInitialized at the end.
        view.AllowNavigation(false);
        
        var payload = CoreIocContainer.Resolve<ILubricationPointPayload>();
        node = payload.MultiNode;

        InitView();
        view.SetAutomationIds("Lubrication.text_planned_amount", "Lubrication.text_actual_amount", "Lubrication.text_progress");
        lubricationPoint = await HierarchyRepository.GetNodeById(node.Node.Id, RouteId.Id);
        lubricantUnit = lubricationPoint.LubricantUnit;
        latestMeasurement = await LatestMeasurement();
        // Runs after latestMeasurement is loaded, because the remaining amount depends on it.
        InitGreaseGun();
        
        AssetImage assetImage = null;
        try
        {
            // A failure to load the image is only logged; the screen is filled without it.
            assetImage = await CoreIocContainer.Resolve<IAssetImageProvider>().Get(node.AssetId);   
        }
        catch (Exception e)
        {
            logger
                .WithParam("assetId", node.AssetId)
                .WithParam("nodeId", node.PointId)
                .WithParam("routeId", RouteId)
                .Error(e, "Could not get Asset image");
        }

        view.BatchUpdate(t =>
        {
            if (assetImage != null)
            {
                t.SetAssetImage(assetImage.ImageData, assetImage.GetCoordinate(new List<string> { lubricationPoint.Id }));
            }
            
            t.SetLubricationInstruction(lubricationPoint.LubricateInstructions);
            t.SetPlannedAmount(lubricationPoint.LubricantVolume, lubricationPoint.LubricantUnit);
            t.SetLubricant(lubricationPoint.Lubricant);
            t.SetMachineState(lubricationPoint.LubricationMachineState);
            t.SetActualAmount(ToAmountString(latestMeasurement?.Value));
        });

        await LoadAdditionalFiles();
        
        isInitialized = true;
        UpdateNavigationAllowed();
    }

    /// <summary>
    /// Sends the planned volume minus what is already recorded, with a floor of zero. For example,
    /// planned 10 with 4 recorded sends 6, and planned 10 with 12 recorded sends 0.
    /// </summary>
    private void InitGreaseGun() {
        var amount = lubricationPoint.LubricantVolume;
        amount -= latestMeasurement?.Value ?? 0;
        if (amount < 0)
        {
            amount = 0;
        }
        greaseGunPresenter.InitView(amount, lubricantUnit.ToTLGB20Unit());
    }

    public void Invalidate()
    {
    }

    public async Task ToggleFlashlight()
    {
        await greaseGunPresenter?.ToggleFlashlight();
    }

    public async void OnActualAmountChanged(string value)
    {
        await SaveUserInput(value);
    }

    public void SetIsEditing(bool isEditing)
    {
        this.isEditing = isEditing;
        UpdateNavigationAllowed();
    }

    private void SetIsSaving(bool isSaving)
    {
        this.isSaving = isSaving;
        UpdateNavigationAllowed();
    }

    private void UpdateNavigationAllowed()
    {
        // Navigation is allowed only when initialized, not editing and not saving.
        view.AllowNavigation(!isEditing && !isSaving && isInitialized);
    }

    private async Task SaveUserInput(string text)
    {
        SetIsSaving(true);

        try
        {
            // Empty input deletes the recorded amount and resends the full planned volume to the
            // grease gun.
            if (string.IsNullOrEmpty(text))
            {
                await DeleteLatestMeasurement();
                latestMeasurement = null;
                InitGreaseGun();
                return;
            }

            // Text that does not parse as a double is ignored: nothing is saved and
            // latestMeasurement is kept.
            if (double.TryParse(text, out var value))
            {
                latestMeasurement = await SaveMeasurement(value);
                InitGreaseGun();
            }
        }
        finally
        {
            // The finally block clears the saving flag even if a delete or save throws, so
            // navigation is not left blocked.
            SetIsSaving(false);
        }
    }

    private async Task<INumericValueMeasurement> LatestMeasurement()
    {
        return await MeasurementService.GetLatestMeasurementByPointId<INumericValueMeasurement>(node.Node.Id, RouteId.Id);
    }

    private async Task<bool> DeleteLatestMeasurement()
    {
        var measurement = await LatestMeasurement();
        if (measurement == null)
        {
            return true;
        }
        return await MeasurementService.DeleteDataForMeasurement(measurement.Id);
    }

    /// <summary>
    /// Replaces the latest measurement: it deletes the current one, saves the value in the point's
    /// unit with alarm status NOT_CONFIGURED, then reads back the new latest measurement.
    /// </summary>
    private async Task<INumericValueMeasurement> SaveMeasurement(double value)
    {
        var measurement = await LatestMeasurement();
        if (measurement != null)
        {
            await MeasurementService.DeleteDataForMeasurement(measurement.Id);
        }
        
        await MeasurementService.SaveNumeric(node.Node.Id, RouteId, value, lubricantUnit, AlarmStatus.NOT_CONFIGURED);

        return await LatestMeasurement();
    }

    /// <summary>
    /// For example, a device total of 2.5 with 4 already recorded shows "6.5" in the view.
    /// </summary>
    public void OnAmountUpdated(double value)
    {
        lubeAmountInProgress = value;
        var newValue = lubeAmountInProgress + (latestMeasurement?.Value ?? 0);
        view.HideKeyboard();
        view.SetActualAmount(ToAmountString(newValue));
    }

    public async void OnAmountFinalized()
    {
        SetIsSaving(true);

        try
        {
            // The in-progress amount is reset before the save is awaited, so a following update
            // starts again from zero.
            double finalValue = lubeAmountInProgress + (latestMeasurement?.Value ?? 0);
            lubeAmountInProgress = 0;
            await SaveMeasurement(finalValue);
        }
        finally
        {
            SetIsSaving(false);
        }
    }

    private string ToAmountString(double? value)
    {
        // Null gives null, which leaves the field empty. Otherwise the value is shown with at most
        // two decimals: 6.456 becomes "6.46" and 6.0 becomes "6".
        return value == null ? null : value.Value.ToString("0.##");
    }
}
