/*
 * Names the four states of a connection's lifecycle.
 */
namespace ZalraVo.Common.Communication {
    public enum ConnectionState : int {
        Connected = 0,
        Disconnected = 1,
        Connecting = 2,
        Disconnecting = 3,
    }
}
