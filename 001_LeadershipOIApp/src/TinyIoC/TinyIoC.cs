#pragma warning disable 1591 // this is an embedded library; we don't need to enforce doc comments here

namespace TinyIoC
{
    public enum DuplicateImplementationActions
    {
        RegisterSingle,
        RegisterMultiple,
        Fail,
    }

    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }

    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }

}

#pragma warning restore 1591 // this is an embedded library; we don't need to enforce doc comments here
