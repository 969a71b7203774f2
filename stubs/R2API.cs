// Stand-in for the modding API (R2API): the attribute by which a plug-in states its network
// compatibility. Nothing reads it here.
using System;

namespace R2API.Utils;

public enum CompatibilityLevel
{
    NoNeedForSync
}

public enum VersionStrictness
{
    EveryoneNeedSameModVersion
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class)]
public sealed class NetworkCompatibility : Attribute
{
    public NetworkCompatibility(CompatibilityLevel compatibility, VersionStrictness versionStrictness)
    {
    }
}
