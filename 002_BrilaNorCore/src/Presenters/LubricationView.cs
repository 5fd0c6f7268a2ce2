/*
 * View contract for a lubrication point, combining node and grease gun views with a set of
 * lubrication setters. BatchUpdate hands those setters to a callback, so several can be applied in
 * one pass.
 */
namespace BrilaNor.Core.Presenters;
using System;
using BrilaNor.Core.Models;
public interface ILubricationView : INodeView, IGreaseGunView, ILubricationViewBatchUpdate
{
    /// <summary>
    /// The view passes an ILubricationViewBatchUpdate to action; since ILubricationView also
    /// implements that interface, the setters can still be called one at a time.
    /// </summary>
    void BatchUpdate(Action<ILubricationViewBatchUpdate> action);
}
public interface ILubricationViewBatchUpdate
{
    void SetPlannedAmount(double amount, string unit);
    void SetLubricant(string lubricant);
    void SetMachineState(MachineState? machineState);
    /// <summary>
    /// Same signature as INodeView.SetAssetImage, so one public method in an implementing class
    /// serves both interfaces.
    /// </summary>
    void SetAssetImage(byte[] imageData, XYCoordinate measurementLocation);
    void SetLubricationInstruction(string lubricationInstruction);
    void SetActualAmount(string actualAmount);
    void AllowNavigation(bool allowNavigation);
    void SetAutomationIds(string labelPlannedAmountId, string textFieldActualAmountId, string labelProgressLubricationId);
}
