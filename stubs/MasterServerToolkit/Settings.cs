// Stand-in setting of the start, read by the MasterServerToolkit stand-in (not part of MST).
namespace Stubs
{
    /// <summary>The start's switches (set on every boot; Engine.Reset leaves them alone).</summary>
    public static class Settings
    {
        /// <summary>--no-master: the master is down, so ClientToMasterConnector fails to connect.</summary>
        public static bool NoMaster;
    }
}
