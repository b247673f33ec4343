// Stand-in of the game's Zorro.Core.Serizalization.IBinarySerializable: sync data to bytes and back, throwing on bytes that do not read.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Zorro.Core.Serizalization;

/// <summary>
/// A sync payload. The bytes are the public instance fields in declaration order, little-endian: numbers and enums
/// at their size, bool one byte (0 or 1), string an int length then UTF-8, an array or list an int count then the
/// items (a length of -1 is null), a class a byte 1 (or 0 for null) then its fields, a struct its fields.
/// </summary>
public interface IBinarySerializable
{
    /// <summary>Reads a T from the bytes; throws when they end early or hold what cannot be read.</summary>
    static T GetFromManagedArray<T>(byte[] data)
    {
        if (data == null) throw new ArgumentNullException(nameof(data));
        using BinaryReader reader = new BinaryReader(new MemoryStream(data, false), Encoding.UTF8);
        return (T)ReadFields(reader, typeof(T), Activator.CreateInstance(typeof(T), true));
    }

    static byte[] ToManagedArray<T>(T value)
    {
        using MemoryStream stream = new MemoryStream();
        using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8, true))
        {
            WriteFields(writer, typeof(T), value);
        }
        return stream.ToArray();
    }

    private static IEnumerable<FieldInfo> FieldsOf(Type type) =>
        type.GetFields(BindingFlags.Instance | BindingFlags.Public).OrderBy(field => field.MetadataToken);

    private static void WriteFields(BinaryWriter writer, Type type, object value)
    {
        foreach (FieldInfo field in FieldsOf(type))
        {
            Write(writer, field.FieldType, field.GetValue(value));
        }
    }

    private static object ReadFields(BinaryReader reader, Type type, object value)
    {
        foreach (FieldInfo field in FieldsOf(type))
        {
            field.SetValue(value, Read(reader, field.FieldType));
        }
        return value;
    }

    private static void Write(BinaryWriter writer, Type type, object value)
    {
        if (type.IsEnum)
        {
            Write(writer, Enum.GetUnderlyingType(type), Convert.ChangeType(value, Enum.GetUnderlyingType(type)));
        }
        else if (type == typeof(int)) writer.Write((int)value);
        else if (type == typeof(uint)) writer.Write((uint)value);
        else if (type == typeof(short)) writer.Write((short)value);
        else if (type == typeof(ushort)) writer.Write((ushort)value);
        else if (type == typeof(byte)) writer.Write((byte)value);
        else if (type == typeof(long)) writer.Write((long)value);
        else if (type == typeof(ulong)) writer.Write((ulong)value);
        else if (type == typeof(float)) writer.Write((float)value);
        else if (type == typeof(bool)) writer.Write((bool)value);
        else if (type == typeof(string))
        {
            if (value == null)
            {
                writer.Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes((string)value);
            writer.Write(bytes.Length);
            writer.Write(bytes);
        }
        else if (ItemTypeOf(type) is Type itemType)
        {
            if (value == null)
            {
                writer.Write(-1);
                return;
            }
            IList items = (IList)value;
            writer.Write(items.Count);
            foreach (object item in items)
            {
                Write(writer, itemType, item);
            }
        }
        else if (type.IsValueType)
        {
            WriteFields(writer, type, value);
        }
        else
        {
            writer.Write(value != null);
            if (value != null) WriteFields(writer, type, value);
        }
    }

    private static object Read(BinaryReader reader, Type type)
    {
        if (type.IsEnum) return Enum.ToObject(type, Read(reader, Enum.GetUnderlyingType(type)));
        if (type == typeof(int)) return reader.ReadInt32();
        if (type == typeof(uint)) return reader.ReadUInt32();
        if (type == typeof(short)) return reader.ReadInt16();
        if (type == typeof(ushort)) return reader.ReadUInt16();
        if (type == typeof(byte)) return reader.ReadByte();
        if (type == typeof(long)) return reader.ReadInt64();
        if (type == typeof(ulong)) return reader.ReadUInt64();
        if (type == typeof(float)) return reader.ReadSingle();
        if (type == typeof(bool)) return ReadFlag(reader);
        if (type == typeof(string))
        {
            int length = ReadLength(reader);
            return length < 0 ? null : Encoding.UTF8.GetString(reader.ReadBytes(length));
        }
        if (ItemTypeOf(type) is Type itemType)
        {
            int count = ReadLength(reader);
            if (count < 0) return null;
            IList items = type.IsArray ? Array.CreateInstance(itemType, count) : (IList)Activator.CreateInstance(type);
            for (int index = 0; index < count; index++)
            {
                object item = Read(reader, itemType);
                if (type.IsArray) items[index] = item;
                else items.Add(item);
            }
            return items;
        }
        if (type.IsValueType) return ReadFields(reader, type, Activator.CreateInstance(type));
        return ReadFlag(reader) ? ReadFields(reader, type, Activator.CreateInstance(type, true)) : null;
    }

    // A count or length: -1 is null, anything below or beyond the bytes left cannot be right.
    private static int ReadLength(BinaryReader reader)
    {
        int length = reader.ReadInt32();
        long left = reader.BaseStream.Length - reader.BaseStream.Position;
        if (length < -1 || length > left) throw new InvalidDataException("A length of " + length + " with " + left + " bytes left.");
        return length;
    }

    private static bool ReadFlag(BinaryReader reader)
    {
        byte flag = reader.ReadByte();
        if (flag > 1) throw new InvalidDataException("A flag byte of " + flag + ".");
        return flag == 1;
    }

    // The item type of an array or a List<T>, else null.
    private static Type ItemTypeOf(Type type)
    {
        if (type.IsArray) return type.GetElementType();
        return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
    }
}
