namespace BrilaNor.Tests.Support;

/// <summary>
/// Ids of the hierarchy nodes in the backend stand-in's data (stubs/Server/seed.json).
/// </summary>
public static class Seed
{
    public const string Asset1 = "a5000000-0000-4000-8000-000000000001"; // a-1
    public const string Asset2 = "a5000000-0000-4000-8000-000000000002"; // a-2
    public const string Floc1 = "f1000000-0000-4000-8000-000000000001"; // fl-1
    public const string PtAcc = "b0000000-0000-4000-8000-000000000001"; // pt-acc
    public const string PtCurrent = "b0000000-0000-4000-8000-000000000003"; // pt-current
    public const string PtLube = "b0000000-0000-4000-8000-000000000005"; // lubrication, 5 gram
    public const string PtEnv = "b0000000-0000-4000-8000-000000000004"; // pt-env
    public const string PtNum = "b0000000-0000-4000-8000-000000000007"; // pt-num
    public const string PtSingle = "b0000000-0000-4000-8000-000000000008"; // pt-single
    public const string PtTemp = "b0000000-0000-4000-8000-000000000009"; // pt-temp
    public const string PtVel = "b0000000-0000-4000-8000-000000000010"; // pt-vel
}
