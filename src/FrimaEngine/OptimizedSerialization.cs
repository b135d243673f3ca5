/*
 * Each closed generic type picks its reader and writer once, on first use, and keeps them in
 * static fields. Only bool, int and string are supported. Values must be read with the same types,
 * in the same order, as they were written.
 */
using System;
using System.IO;

namespace FrimaEngine
{
	/// <summary>
	/// Compact writing of save values: a bool takes one byte, an int its 7-bit encoded form, a
	/// string a null flag then its text.
	/// </summary>
	public static class OptimizedSerialization
	{
		public static class OptzSerializer<T>
		{
			/// <summary>
			/// An unsupported T makes this initializer throw, which shows up as a
			/// TypeInitializationException. The cast works because, for a matching T, the delegate
			/// built has exactly this type.
			/// </summary>
			private static readonly Func<BinaryReader, T> s_Read = (Func<BinaryReader, T>)Readers();
			private static readonly Action<BinaryWriter, T> s_Write = (Action<BinaryWriter, T>)Writers();

			public static void Read(BinaryReader aReader, out T aValue)
			{
				aValue = s_Read(aReader);
			}

			public static void Write(BinaryWriter aWriter, T aValue)
			{
				s_Write(aWriter, aValue);
			}

			private static Delegate Readers()
			{
				if (typeof(T) == typeof(bool))
				{
					return new Func<BinaryReader, bool>(r => r.ReadBoolean());
				}
				if (typeof(T) == typeof(int))
				{
					return new Func<BinaryReader, int>(r => r.Read7BitEncodedInt());
				}
				if (typeof(T) == typeof(string))
				{
					return new Func<BinaryReader, string>(r => r.ReadBoolean() ? r.ReadString() : null);
				}
				throw new NotSupportedException("OptzSerializer: no reader for " + typeof(T).Name);
			}

			private static Delegate Writers()
			{
				if (typeof(T) == typeof(bool))
				{
					return new Action<BinaryWriter, bool>((w, v) => w.Write(v));
				}
				if (typeof(T) == typeof(int))
				{
					// Values 0 to 127 take one byte, 300 takes two (0xAC, 0x02), and negative
					// values take five.
					return new Action<BinaryWriter, int>((w, v) => w.Write7BitEncodedInt(v));
				}
				if (typeof(T) == typeof(string))
				{
					return new Action<BinaryWriter, string>((w, v) =>
					{
						// The flag lets null survive a round trip, which a plain length-prefixed
						// string cannot hold.
						w.Write(v != null);
						if (v != null)
						{
							w.Write(v);
						}
					});
				}
				throw new NotSupportedException("OptzSerializer: no writer for " + typeof(T).Name);
			}
		}
	}
}
