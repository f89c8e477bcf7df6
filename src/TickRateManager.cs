/*
 * Runs a fixed-rate tick loop for registered ITickable objects and keeps a clock synced with the
 * server by a single round-trip exchange.
 */
using MelroVik;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class TickRateManager : MonoBehaviour
{
    public static TickRateManager instance;


    /// <summary>
    /// Ticks per second; Awake turns it into seconds per tick, for example 20 gives 0.05.
    /// </summary>
    [SerializeField] private float tickRate;

    private float ticksToCount;
    private float ticks;

    private List<ITickable> tickables;

    private Stopwatch stopwatch = new Stopwatch();
    private long timeStampOffSet;

    private void Awake()
    {
        instance = this;
        stopwatch.Start();
        tickables = new List<ITickable>();
        ticksToCount = 1 / tickRate;
        // The tick loop in Update only runs once this flag is set.
        ConnectionInfo.gameStarted = true;
    }

    public void AddToTickables(ITickable tickable)
    {
        tickables.Add(tickable);
    }

    public void RemoveFromTickables(ITickable tickable)
    {
        tickables.Remove(tickable);
    }

    public long GetTimeStamp()
    {
        // Until FinishSyncTimeStamp runs the offset is 0, so this is plain local time.
        return stopwatch.ElapsedMilliseconds + timeStampOffSet;  
    }

    public void StartSyncTimeStamp()
    {
        // The local send time travels to the server and returns with the reply that
        // FinishSyncTimeStamp handles.
        RTTPacket packet = new RTTPacket(stopwatch.ElapsedMilliseconds, 0);
        NetworkManager.instance.SendNetMessage(packet, true, true);
    }

    public void FinishSyncTimeStamp(RTTPacket packet)
    {
        // Holds half the round trip, used as the one-way delay. Sent at 1000 and answered at 1100
        // gives 50; with a server stamp of 5000 the offset is 5000 + 50 - 1100 = 3950, so
        // GetTimeStamp then returns 5050.
        long RTT = (stopwatch.ElapsedMilliseconds - packet.client_timeStamp)/2;

        // The server's clock now reads its stamp plus the way back; the local clock reads Elapsed.
        timeStampOffSet = packet.server_timeStamp + RTT - stopwatch.ElapsedMilliseconds;
        Debug.Log(RTT);
        Debug.Log(GetTimeStamp());
    }

    void Update()
    {
        ticks += Time.deltaTime;

        if(ticks >= ticksToCount && ConnectionInfo.gameStarted)
        {
            // Indexed so a Tick that adds to the list during the loop does not break enumeration.
            for (int i = 0; i < tickables.Count; i++)
            {
                tickables[i].Tick();
            }
            // Reset to zero, so leftover time beyond the interval is dropped and at most one tick
            // runs per frame.
            ticks = 0;
        }
    }
}
