/*
 * Contracts for an over-the-air update: the payload holds the file as bytes, and the view shows
 * progress with text, failure, success and retries.
 */
namespace BrilaNor.Core.Presenters;

using BrilaNor.Core.Utils;

public interface IDeviceOtaPayload
{
    byte[] File { get; }

    void Populate(byte[] file);
}
public interface IDeviceOtaView
{
    void OnProgress(int progress, XString progressText);
    void OnFail();
    void OnFailWithMessage(XString message);
    void OnSuccess();
    void OnRetryStarted();
}
