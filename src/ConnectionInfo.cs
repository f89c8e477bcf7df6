/*
 * Holds process-wide static connection settings, the player's nickname and token, and a
 * game-started flag.
 */
using UnityEngine;

public static class ConnectionInfo
{
    public static string           IP;
    public static string        Port;
    public static string    nickname;
    public static string     myToken;
    public static bool   gameStarted = false;
}
