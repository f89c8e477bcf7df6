/*
 * Declares a serializable struct pairing an integer type with a BaseInfo payload, and an enum of
 * player actions.
 */
namespace MelroVik
{
    [System.Serializable]
    public struct BasePacket
    {
        public int type;
        public BaseInfo data;
    }

    public enum Methods
    {
        UpdateDirAndPos,
        Jump,
        Crouch,
        Standed,
        Shot,
        Paused,
        Unpaused
    }

}
