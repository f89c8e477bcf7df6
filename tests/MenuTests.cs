/*
 * Types the address, port and nickname into the menu and presses connect with the listener
 * stopped. The values must be kept in ConnectionInfo as the game scene loads, and the failed
 * connection must then end in scene 2.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void ConnectKeepsTheTypedValuesAndWithNoServerEndsInSceneTwo()
    {
        Engine.Load(0);
        Frames(1);
        listener.Stop();
        Find("ip").GetComponent<TMP_InputField>().text = "127.0.0.1";
        Find("port").GetComponent<TMP_InputField>().text = Port.ToString();
        Find("nickname").GetComponent<TMP_InputField>().text = "Ann";
        Find("connect").GetComponent<Button>().onClick();
        Assert.True(Until(() => Engine.scene == 1));
        Assert.Equal(("127.0.0.1", Port.ToString(), "Ann"), (ConnectionInfo.IP, ConnectionInfo.Port, ConnectionInfo.nickname));
        Assert.True(Until(() => Engine.scene == 2));
    }
}
