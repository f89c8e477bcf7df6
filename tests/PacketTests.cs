/*
 * Checks the wire format of the ten packet classes, where each class's type number is its index in
 * the array. Each ToBytes output must start with that number as a 4-byte integer and carry exactly
 * the payload size listed for it. A fresh instance of the same class, reading the payload back
 * through a stream and reader, must give equal field values. The assembly attribute stops tests
 * running in parallel, so tests sharing the static Engine and ConnectionInfo never run at once.
 */
using MelroVik;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PacketTests
{
    [Fact]
    public void EachPacketStartsWithItsTypeAndReadsBackToTheSameValues()
    {
        Vector3 a = new Vector3(1, 2, 3), b = new Vector3(4, 5, 6), c = new Vector3(7, 8, 9);
        int[] sizes = { 48, 28, 33, 16, 17, 12, 4, 4, 4, 1 };
        var packets = new (BaseInfo sent, Func<BaseInfo, object> values)[]
        {
            (new SyncTransformPacket(a, b, c, 99, 2), p => { var s = (SyncTransformPacket)p; return (s.position, s.velocity, s.rotation, s.timeStamp, s.id); }),
            (new ShootPacket(a, b, 0, 3), p => { var s = (ShootPacket)p; return (s.position, s.dir, s.id); }),
            (new NewPlayerPacket(1, "Ann", a), p => { var s = (NewPlayerPacket)p; return (s.p_index, s.nickname, s.position); }),
            (new RTTPacket(10, 20), p => { var s = (RTTPacket)p; return (s.client_timeStamp, s.server_timeStamp); }),
            (new RegisterPacket("Bob"), p => ((RegisterPacket)p).nicknameToken),
            (new PosCorrectionPacket(a), p => ((PosCorrectionPacket)p).position),
            (new DisconnectionPacket(3), p => ((DisconnectionPacket)p).id),
            (new SetHealthPacket(75), p => ((SetHealthPacket)p).amount),
            (new DamagePacket(2), p => ((DamagePacket)p).id),
            (new GameEndPacket(true), p => ((GameEndPacket)p).value),
        };
        for (int type = 0; type < packets.Length; type++)
        {
            byte[] bytes = packets[type].sent.ToBytes();
            Assert.Equal(type, BitConverter.ToInt32(bytes, 0));
            Assert.Equal(sizes[type], bytes.Length - 4);
            BaseInfo read = (BaseInfo)Activator.CreateInstance(packets[type].sent.GetType());
            // The stream skips the 4 type bytes, while FromBytes also gets the whole array with
            // the type included.
            using var ms = new MemoryStream(bytes, 4, bytes.Length - 4);
            using var reader = new BinaryReader(ms);
            read.FromBytes(bytes, ms, reader);
            // Field values are compared as tuples, so a field read back wrong fails even when the
            // length matched.
            Assert.Equal(packets[type].values(packets[type].sent), packets[type].values(read));
        }
    }
}
