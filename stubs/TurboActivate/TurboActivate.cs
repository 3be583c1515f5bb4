// Stand-in for the TurboActivate package (not served here). Its licence server can't be
// reached from this machine, so this replacement always refuses: nothing is ever genuine or
// activated, a trial has no days left, and every call that would ask the activation server
// fails with a TurboActivateException. No key, date or setting makes it answer yes.
using System;

namespace wyDay.TurboActivate;

[Flags]
public enum TA_Flags : uint
{
    TA_SYSTEM = 1,
    TA_USER = 2,
    TA_VERIFIED_TRIAL = 16,
}

public enum IsGenuineResult
{
    Genuine,
    GenuineFeaturesChanged,
    NotGenuine,
    NotGenuineInVM,
    InternetError,
}

public enum TA_TrialStatus
{
    TA_CB_EXPIRED,
    TA_CB_EXPIRED_FRAUD,
}

public class StatusArgs : EventArgs
{
    public TA_TrialStatus Status { get; set; }
}

public class TurboActivateException : Exception
{
    public TurboActivateException(string message) : base(message) { }
}

public class TrialExpiredException : TurboActivateException
{
    public TrialExpiredException() : base("The trial has expired.") { }
}

public class TurboActivate
{
    private const string ServerUnreachable = "The activation server can't be reached.";

    public TurboActivate(string versionGuid, string? datFilePath) { }

    public event EventHandler<StatusArgs>? TrialChange;

    public IsGenuineResult IsGenuine(uint daysBetweenChecks, uint graceDaysOnInetErr, bool skipOffline, bool offlineShowInetErr) =>
        IsGenuineResult.NotGenuine;

    public bool IsActivated() => false;

    public void Activate(string? extraData) => throw new TurboActivateException(ServerUnreachable);

    public void Deactivate(bool eraseProductKey = false) => throw new TurboActivateException("The product is not activated.");

    public bool CheckAndSavePKey(string productKey, TA_Flags flags) => false;

    public void UseTrial(TA_Flags flags, string? extraData)
    {
        TrialChange?.Invoke(this, new StatusArgs { Status = TA_TrialStatus.TA_CB_EXPIRED });
        throw new TrialExpiredException();
    }

    public uint TrialDaysRemaining(TA_Flags flags) => 0;
}
