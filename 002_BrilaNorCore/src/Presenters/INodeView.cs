/*
 * Base view contract for point screens: description, alarm status, text input, asset image with a
 * coordinate, data presence and additional files.
 */
namespace BrilaNor.Core.Presenters;
using BrilaNor.Core.Models;
using BrilaNor.Core.Models.Enums;
using BrilaNor.Core.Services.AssetImage;

public interface INodeView
{
    void SetPointDescription(string pointDescription);
    void SetAlarmStatus(AlarmStatus alarmStatus);
    void SetTextInputValue(string value);
    void SetTextInputFocused();
    void SetTextInputPlaceHolder(string placeholder);
    void SetAssetImage(byte[] imageData, XYCoordinate coordinate);
    void SetHasData(bool hasData);
    void SetHasAdditionalFile();
    void OnShowAdditionalFile(AdditionalFileVM additionalFile);
    /// <summary>
    /// Toggles the downloading state while an additional file is fetched.
    /// </summary>
    void OnDowloadingAdditionalFile(bool downloading);
}
