// Stand-in for the callback interfaces of the Neo smartpen SDK's two pen protocols (Neosmartpen.Net).
using System;

namespace Neosmartpen.Net.Protocol.v1
{
    public interface PenCommV1Callbacks
    {
        void onConnected(IPenComm sender, int maxForce, string firmwareVersion);
        void onPenAuthenticated(IPenComm sender);
        void onDisconnected(IPenComm sender);
        void onReceiveDot(IPenComm sender, Dot dot);
        void onUpDown(IPenComm sender, bool isUp);
        void onReceivedPenStatus(IPenComm sender, int timeoffset, long timetick, int maxForce, int battery, int usedmem, int pencolor,
            bool autopowerMode, bool accelerationMode, bool hoverMode, bool beep, short autoshutdownTime, short penSensitivity, string modelName);
        void onPenPasswordRequest(IPenComm sender, int retryCount, int resetCount);
        void onPenPasswordSetUpResponse(IPenComm sender, bool result);
        void onPenSensitivitySetUpResponse(IPenComm sender, bool result);
        void onPenAutoShutdownTimeSetUpResponse(IPenComm sender, bool result);
        void onPenBeepSetUpResponse(IPenComm sender, bool result);
        void onPenAutoPowerOnSetUpResponse(IPenComm sender, bool result);
        void onPenHoverSetUpResponse(IPenComm sender, bool result);
        void onPenColorSetUpResponse(IPenComm sender, bool result);
        void onAvailableNoteAccepted(IPenComm sender, bool result);
        void onOfflineDataList(IPenComm sender, OfflineDataInfo[] offlineNotes);
        void onStartOfflineDownload(IPenComm sender);
        void onUpdateOfflineDownload(IPenComm sender, int total, int amountDone);
        void onFinishedOfflineDownload(IPenComm sender, bool result);
        void onReceiveOfflineStrokes(IPenComm sender, Stroke[] strokes);
        void onReceivedFirmwareUpdateStatus(IPenComm sender, int total, int amountDone);
        void onReceivedFirmwareUpdateResult(IPenComm sender, bool result);
        void onErrorDetected(IPenComm sender, ErrorType errorType, long timestamp, Dot dot, string extraData);
    }
}

namespace Neosmartpen.Net.Protocol.v2
{
    public interface PenCommV2Callbacks
    {
        void onConnected(IPenComm sender, string macAddress, string deviceName, string fwVersion, string protocolVersion, string subName, int maxForce);
        void onPenAuthenticated(IPenComm sender);
        void onDisconnected(IPenComm sender);
        void onReceiveDot(IPenComm sender, Dot dot, ImageProcessingInfo imageProcessingInfo);
        void onReceivePenStatus(IPenComm sender, bool locked, int passwdMaxReTryCount, int passwdRetryCount, long timestamp,
            short autoShutdownTime, int maxForce, int battery, int usedmem, bool useOfflineData, bool autoPowerOn, bool penCapPower,
            bool hoverMode, bool beep, short penSensitivity, PenCommV2.UsbMode usbmode, bool downsampling, string btLocalName,
            PenCommV2.DataTransmissionType dataTransmissionType);
        void onPenPasswordRequest(IPenComm sender, int retryCount, int resetCount);
        void onPenPasswordSetUpResponse(IPenComm sender, bool result);
        void onReceiveBatteryAlarm(IPenComm sender, int battery);
        void onReceiveOfflineDataList(IPenComm sender, params OfflineDataInfo[] offlineNotes);
        void onStartOfflineDownload(IPenComm sender);
        void onReceiveOfflineStrokes(IPenComm sender, int total, int amountDone, Stroke[] strokes);
        void onFinishedOfflineDownload(IPenComm sender, bool result);
        void onRemovedOfflineData(IPenComm sender, bool result);
        void onPenOfflineDataSetUpResponse(IPenComm sender, bool result);
        void onPenTimestampSetUpResponse(IPenComm sender, bool result);
        void onPenSensitivitySetUpResponse(IPenComm sender, bool result);
        void onPenAutoShutdownTimeSetUpResponse(IPenComm sender, bool result);
        void onPenAutoPowerOnSetUpResponse(IPenComm sender, bool result);
        void onPenCapPowerOnOffSetupResponse(IPenComm sender, bool result);
        void onPenBeepSetUpResponse(IPenComm sender, bool result);
        void onPenHoverSetUpResponse(IPenComm sender, bool result);
        void onPenColorSetUpResponse(IPenComm sender, bool result);
        void onPenUsbModeSetUpResponse(IPenComm sender, bool result);
        void onPenDownSamplingSetUpResponse(IPenComm sender, bool result);
        void onPenBtLocalNameSetUpResponse(IPenComm sender, bool result);
        void onPenFscSensitivitySetUpResponse(IPenComm sender, bool result);
        void onPenDataTransmissionTypeSetUpResponse(IPenComm sender, bool result);
        void onPenBeepAndLightResponse(IPenComm sender, bool result);
        void onReceiveFirmwareUpdateStatus(IPenComm sender, int total, int amountDone);
        void onReceiveFirmwareUpdateResult(IPenComm sender, bool result);
        void onAvailableNoteAccepted(IPenComm sender, bool result);
        void onParsingError(IPenComm sender, Exception error);
        void onPenProfileReceived(IPenComm sender, PenProfileReceivedCallbackArgs args);
        void onErrorDetected(IPenComm sender, ErrorType errorType, long timestamp, Dot dot, string extraData, ImageProcessErrorInfo imageProcessErrorInfo);
    }
}
