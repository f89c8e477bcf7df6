 /*
  * Defines binary network packets that share one abstract base. Each subclass writes itself with a
  * BinaryWriter as a 4-byte little-endian int type tag (0 through 9, one per class), followed by
  * its fields. Each subclass reads itself back from a BinaryReader positioned just past that tag.
  * FromBytes never reads the tag, so the caller must consume it first and use it to choose the
  * matching subclass. There are no field markers, so ToBytes and FromBytes must keep the same
  * field order and types.
  */
 using System.IO;
 using UnityEngine;
 
  

namespace MelroVik
{


    public abstract class BaseInfo
    {
        /// <summary>
        /// Payload byte count set by the subclass constructors; it excludes the 4-byte tag that
        /// ToBytes prepends, so a SyncTransformPacket with size 48 serializes to 52 bytes.
        /// </summary>
        public int size;
        public abstract byte[] ToBytes();
        /// <summary>
        /// Implementations pull fields from reader in the exact order their ToBytes writes them,
        /// starting after the tag.
        /// </summary>
        public abstract void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader);

    }

    /// <summary>
    /// Tag 0: position, velocity and rotation as nine floats, then a 64-bit timestamp and an int
    /// id.
    /// </summary>
    public class SyncTransformPacket : BaseInfo
    {
        public Vector3 position;
        public Vector3 velocity;
        public Vector3 rotation;
        public long timeStamp;
        public int id;

        public SyncTransformPacket(Vector3 position, Vector3 velocity, Vector3 rotation, long timeStamp, int id)
        {
            this.position = position;
            this.velocity = velocity;
            this.rotation = rotation;
            this.timeStamp = timeStamp;
            this.id = id;
            // 48 = 9 floats × 4 bytes (36) + long timestamp (8) + int id (4).
            size = 48;
        }
        public SyncTransformPacket()
        {
            size = 48;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            // Vector3 arguments are evaluated left to right, so x, y and z come off the stream in
            // the order they were written; reordering reads on either side would shift every later
            // field.
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            velocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            rotation = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            timeStamp = reader.ReadInt64();
            id = reader.ReadInt32();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    // An int literal selects Write(int), which emits a 4-byte tag; a byte or short
                    // here would change the tag width the reader expects.
                    writer.Write(0);
                    writer.Write(position.x);
                    writer.Write(position.y);
                    writer.Write(position.z);
                    writer.Write(velocity.x);
                    writer.Write(velocity.y);
                    writer.Write(velocity.z);
                    writer.Write(rotation.x);
                    writer.Write(rotation.y);
                    writer.Write(rotation.z);
                    writer.Write(timeStamp);
                    writer.Write(id);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    /// <summary>
    /// Tag 1: origin and direction as six floats, then the id.
    /// </summary>
    public class ShootPacket : BaseInfo
    {
        public Vector3 position;
        public Vector3 dir;
        public int id;

        public ShootPacket(Vector3 position, Vector3 dir, long timeStamp, int id)
        {
            this.position = position;
            this.dir = dir;
            this.id = id;
            // 28 = 6 floats (24) + int id (4).
            size = 28;
        }

        public ShootPacket()
        {
            size = 28;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            dir = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
            id = reader.ReadInt32();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(1);
                    writer.Write(position.x);
                    writer.Write(position.y);
                    writer.Write(position.z);
                    writer.Write(dir.x);
                    writer.Write(dir.y);
                    writer.Write(dir.z);
                    writer.Write(id);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    public class NewPlayerPacket : BaseInfo
    {
        public int p_index;
        public string nickname;
        public Vector3 position;

        public NewPlayerPacket(int p_index, string nickname, Vector3 position)
        {
            this.p_index = p_index;
            // Names shorter than 16 characters are padded with '#', so "Bob" becomes "Bob"
            // followed by 13 '#'; longer names pass through unchanged, and a null name throws at
            // the Length check.
            if (nickname.Length < 16)
            {
                for(int i = nickname.Length; i < 16; i++)
                {
                    nickname += "#";
                }
            }
            this.nickname = nickname;
            this.position = position;
            // 33 = int index (4) + string with a 1-byte length prefix and 16 one-byte characters
            // (17) + three floats (12); this count holds only for a 16-character name whose
            // characters each encode to one byte.
            size = 33;
        }

        public NewPlayerPacket()
        {
            size = 33;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            p_index = reader.ReadInt32();
            // ReadString consumes the length prefix that Write(string) emitted, so the '#' padding
            // comes back as part of the name.
            nickname = reader.ReadString();
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(2);
                    writer.Write(p_index);
                    // Uses the writer's default UTF-8 encoding and a 7-bit encoded byte-length
                    // prefix, which is one byte for up to 127 bytes.
                    writer.Write(nickname);
                    writer.Write(position.x);
                    writer.Write(position.y);
                    writer.Write(position.z);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    /// <summary>
    /// Tag 3: two 64-bit timestamps, one named for each side of the connection.
    /// </summary>
    public class RTTPacket : BaseInfo
    {
        public long client_timeStamp;
        public long server_timeStamp;

        public RTTPacket(long client_timeStamp, long server_timeStamp)
        {
            this.client_timeStamp = client_timeStamp;
            this.server_timeStamp = server_timeStamp;
            // 16 = two longs of 8 bytes each.
            size = 16;
        }

        public RTTPacket()
        {
            size = 16;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            client_timeStamp = reader.ReadInt64();
            server_timeStamp = reader.ReadInt64();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(3);
                    writer.Write(client_timeStamp);
                    writer.Write(server_timeStamp);
                }

                data = ms.ToArray();
            }
            return data;
        }
    }


    public class RegisterPacket : BaseInfo
    {
        /// <summary>
        /// Holds the 16-character padded or truncated name, not the raw constructor argument.
        /// </summary>
        public string nicknameToken;

        /// <summary>
        /// Uses the same 16-character '#' padding as NewPlayerPacket; longer names are cut to 16. A
        /// null nickname throws at the Length check.
        /// </summary>
        public RegisterPacket(string nickname)
        {
            if (nickname.Length < 16)
            {
                for (int i = nickname.Length; i < 16; i++)
                {
                    nickname += "#";
                }
            }
            else
                nickname = nickname.Substring(0, 16);
            nicknameToken = nickname;
            // 17 is 1 length-prefix byte plus 16 characters, written as one ASCII byte each.
            size = 17;
        }

        public RegisterPacket()
        {
            size = 17;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            // ASCII bytes decode identically under UTF-8, so a reader using the default encoding
            // recovers the same text.
            nicknameToken = reader.ReadString();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                // ASCII keeps one byte a character; a character outside it is written as '?'.
                using (var writer = new BinaryWriter(ms, System.Text.Encoding.ASCII))
                {
                    writer.Write(4);
                    writer.Write(nicknameToken);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    /// <summary>
    /// Tag 5: a single position as three floats.
    /// </summary>
    public class PosCorrectionPacket : BaseInfo
    {
        public Vector3 position;

        public PosCorrectionPacket(Vector3 pos)
        {
            position = pos;
        }

        public PosCorrectionPacket()
        {
            // 12 = three floats of 4 bytes.
            size = 12;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using(var ms = new MemoryStream())
            {
                using(var writer = new BinaryWriter(ms))
                {
                    writer.Write(5);
                    writer.Write(position.x);
                    writer.Write(position.y);
                    writer.Write(position.z);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }


    /// <summary>
    /// Tag 6: only the int id, so the payload is 4 bytes.
    /// </summary>
    public class DisconnectionPacket : BaseInfo
    {
        public int id;

        public DisconnectionPacket(int id)
        {
            this.id = id;
            size = 4;
        }

        public DisconnectionPacket()
        {
            size = 4;
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            id = reader.ReadInt32();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms  = new MemoryStream())
            {
                using(var writer = new BinaryWriter(ms))
                {
                    writer.Write(6);
                    writer.Write(id);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }
    /// <summary>
    /// Tag 7: a single float amount; sizeof(float) is 4.
    /// </summary>
    public class SetHealthPacket : BaseInfo
    {
        public float amount;
        public SetHealthPacket(float amount)
        {
            this.amount = amount;
            size = sizeof(float);
        }
        public SetHealthPacket()
        {
            size = sizeof(float);
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            amount = reader.ReadSingle();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(7);
                    writer.Write(amount);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    //DamagePacket: packet receive when client receive damage
    public class DamagePacket : BaseInfo
    {
        public int id;
        public DamagePacket(int id)
        {
            this.id = id;
            // Tag 8 payload; sizeof(int) makes size 4.
            size = sizeof(int);
        }

        public DamagePacket()
        {
            size = sizeof(int);
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            id = reader.ReadInt32();
        }
        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(8);
                    writer.Write(id);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

    /// <summary>
    /// Tag 9: one bool, which BinaryWriter writes as a single byte, matching sizeof(bool) = 1.
    /// </summary>
    public class GameEndPacket : BaseInfo
    {
        public bool value;
        public GameEndPacket(bool value)
        {
            this.value = value;
            size = sizeof(bool);
        }

        public GameEndPacket()
        {
            size = sizeof(bool);
        }

        public override void FromBytes(byte[] data, MemoryStream ms, BinaryReader reader)
        {
            // ReadBoolean treats any nonzero byte as true.
            value = reader.ReadBoolean();
        }

        public override byte[] ToBytes()
        {
            byte[] data;
            using (var ms = new MemoryStream())
            {
                using (var writer = new BinaryWriter(ms))
                {
                    writer.Write(9);
                    writer.Write(value);
                }
                data = ms.ToArray();
            }
            return data;
        }
    }

}
