/*
 * String arrays are serialized for UNET messages as a packed unsigned length followed by each
 * string in order. The reader and writer must keep this same layout.
 */
using UnityEngine.Networking;

namespace Unity
{
    public static class GeneratedNetworkCode
    {
        // 读取字符串数组（先读元素个数，再逐个读字符串）
        public static string[] _ReadArrayString_None(NetworkReader reader)
        {
            int count = (int)reader.ReadPackedUInt32();
            string[] array = new string[count];

            for (int i = 0; i < count; i++)
            {
                array[i] = reader.ReadString();
            }

            return array;
        }

        // 写入字符串数组（先写元素个数，再逐个写字符串）
        public static void _WriteArrayString_None(NetworkWriter writer, string[] value)
        {
            if (value == null)
            {
                // A null array is written as length 0, so the reader gives back an empty array
                // rather than null.
                writer.WritePackedUInt32(0u);
                return;
            }

            writer.WritePackedUInt32((uint)value.Length);

            for (int i = 0; i < value.Length; i++)
            {
                writer.Write(value[i]);
            }
        }
    }
}
