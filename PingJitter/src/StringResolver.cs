/*
 * Turns integer tokens into strings read from an embedded resource and caches them. ResolveString
 * checks a concurrent cache and falls back to DecodeString. DecodeString locks the cache, lazily
 * opens the resource through ResourceStreamReader and derives a key from the static constructor's
 * seed, the tick count and the ValueIterator sequence. It then seeks to a position computed from
 * the token. Each entry is unmasked with a chained generator stream, optionally expanded by
 * Decompress, and turned into text; once the cache holds 39 entries, the reader and key material
 * are released.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace PingJitter
{
	internal static partial class StringResolver
	{
		/// <summary>
		/// Little-endian reader over the resource stream, with a four-byte scratch buffer reused by
		/// ReadInt16 and ReadInt32.
		/// </summary>
		private sealed class ResourceStreamReader
		{
			private Stream stream;

			private byte[] buffer;

			public ResourceStreamReader(Stream source)
			{
				stream = source;
				buffer = new byte[4];
			}

			public Stream GetStream()
			{
				return stream;
			}

			public short ReadInt16()
			{
				Fill(2);
				// Low byte first: bytes 0x34 then 0x12 give 0x1234.
				return (short)(buffer[0] + (buffer[1] << 8));
			}

			public int ReadInt32()
			{
				Fill(4);
				return buffer[0] + (buffer[1] << 8) + (buffer[2] << 16) + (buffer[3] << 24);
			}

			private static void ThrowEndOfStream()
			{
				throw new EndOfStreamException();
			}

			/// <summary>
			/// Fills the scratch buffer with exactly count bytes, looping because Read may return
			/// fewer than asked, and throws EndOfStreamException if the stream ends first.
			/// </summary>
			private void Fill(int count)
			{
				int num = 0;
				int num2 = 0;
				if (count == 1)
				{
					num2 = stream.ReadByte();
					if (num2 == -1)
					{
						ThrowEndOfStream();
					}
					buffer[0] = (byte)num2;
					return;
				}
				do
				{
					num2 = stream.Read(buffer, num, count - num);
					if (num2 == 0)
					{
						ThrowEndOfStream();
					}
					num += num2;
				}
				while (num < count);
			}

			public void Close()
			{
				// The field is cleared before closing, so the reader is unusable afterwards even
				// if Close throws.
				Stream current = stream;
				stream = null;
				if (current != null)
				{
					current.Close();
				}
				buffer = null;
			}

			/// <summary>
			/// Unlike Fill, running out of data is not an error here: the result is trimmed to the
			/// bytes actually read, so callers may get a shorter array.
			/// </summary>
			public byte[] ReadBytes(int count)
			{
				if (count < 0)
				{
					throw new ArgumentOutOfRangeException();
				}
				byte[] array = new byte[count];
				int num = 0;
				int num2;
				do
				{
					num2 = stream.Read(array, num, count);
					if (num2 == 0)
					{
						break;
					}
					num += num2;
					count -= num2;
				}
				while (count > 0);
				if (num != array.Length)
				{
					byte[] array2 = new byte[num];
					Buffer.BlockCopy(array, 0, array2, 0, num);
					array = array2;
				}
				return array;
			}
		}

		/// <summary>
		/// Key computed on the first decode and reused while the reader stays open; it also masks
		/// the per-entry key bytes.
		/// </summary>
		private static int cachedKey;

		private static byte[] keyBlock;

		private static ConcurrentDictionary<int, string> cache;

		/// <summary>
		/// Set by the static constructor from the caller it finds, consumed into the key on the
		/// first decode and then reset to zero.
		/// </summary>
		private static int callerSeed;

		private static short keyLength;

		private static ResourceStreamReader reader;

		private static CallerFlags callerFlags;

		private static byte[] publicKeyToken;

		/// <summary>
		/// Running value mixed along the setup path; its final value decides whether decoding
		/// proceeds, returns a placeholder, or fails the later check.
		/// </summary>
		private static int state;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static StringResolver()
		{
			int num = 527431409;
			int num2 = num ^ -948542164;
			cache = new ConcurrentDictionary<int, string>();
			int skip = 2;
			// Looks two frames up; if that frame is missing, the full trace is taken and frame 1
			// is used instead.
			StackTrace stackTrace = new StackTrace(skip, false);
			skip -= 2;
			StackFrame frame = stackTrace.GetFrame(skip);
			int frameIndex = skip;
			if (frame == null)
			{
				stackTrace = new StackTrace();
				frameIndex = 1;
				frame = stackTrace.GetFrame(frameIndex);
			}
			int num3 = -~~-~-~-~(1921564889 + num ^ num2) ^ -~-~~-~-(-~~((num ^ 172226766) + num2));
			MethodBase methodBase = (frame != null) ? frame.GetMethod() : null;
			if (frame != null)
			{
				num3 ^= -~-~-~~-~(368024811 + num ^ num2);
			}
			Type declaringType = (methodBase != null) ? methodBase.DeclaringType : null;
			// The caller's declaring type chooses which constant is XORed into the seed and which
			// CallerFlags bit is set.
			if (declaringType == typeof(RuntimeMethodHandle))
			{
				num3 ^= (948541883 ^ num) + num2 + skip;
				callerFlags |= CallerFlags.Reflection;
			}
			else if (declaringType == null)
			{
				if (IsTrustedCaller(stackTrace, frameIndex))
				{
					num3 ^= -~~-(-~-~~(-142005013 - num - num2)) - skip;
					callerFlags |= CallerFlags.Trusted;
				}
				else
				{
					callerFlags |= CallerFlags.Unknown;
					num3 ^= -~~-~-~-~(num + 141943929 + num2);
				}
			}
			else
			{
				num3 ^= ~-(-~~-~-~((-948518137 ^ num) - num2)) - skip;
				callerFlags |= CallerFlags.Trusted;
			}
			callerSeed += num3;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ResolveString(int token)
		{
			string value;
			// Cache hits skip the lock and the stream entirely.
			if (cache.TryGetValue(token, out value))
			{
				return value;
			}
			return DecodeString(token, true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string DecodeString(int token, bool cacheResult)
		{
			int num = -1486535763;
			int num2 = num ^ -2069287734;
			string text = null;
			int key;
			int header;
			int flagsWord;
			int expected;
			int snapshot;
			int check;
			byte[] block;
			byte[] data;
			byte[] tokenBytes;
			bool redirected = false;
			while (true)
			{
				// After a redirect, the target token may already be cached, which avoids a second
				// read.
				if (redirected && cache.TryGetValue(token, out text))
				{
					return text;
				}
				redirected = false;
				bool lockTaken = false;
				ConcurrentDictionary<int, string> concurrentDictionary = cache;
				try
				{
					// The cache object doubles as the lock guarding the reader, its stream
					// position and the shared key fields, since seeking and reading must not
					// interleave between threads.
					Monitor.Enter(concurrentDictionary, ref lockTaken);
					// Taken on the first decode, or the first after the reader was released: it
					// opens the resource, whose name is assembled from character codes, and
					// rebuilds the key.
					if (reader == null)
					{
						Assembly executingAssembly = Assembly.GetExecutingAssembly();
						state |= -884324970 - num - num2;
						StringBuilder stringBuilder = new StringBuilder();
						int num6 = num + 1423011054 + num2;
						stringBuilder.Append((char)num6).Append((char)(num6 >> 16));
						num6 = -1422683366 - num ^ num2;
						stringBuilder.Append((char)(num6 >> 16)).Append((char)num6);
						num6 = (-457716543 ^ num) - num2;
						stringBuilder.Append((char)num6).Append((char)(num6 >> 16));
						num6 = -1549536176 - num + num2;
						stringBuilder.Append((char)(num6 >> 16)).Append((char)num6);
						num6 = (-457716543 ^ num) - num2;
						stringBuilder.Append((char)(num6 >> 16)).Append((char)num6);
						num6 = -885943527 - num ^ num2;
						stringBuilder.Append((char)num6);
						Stream stream = executingAssembly.GetManifestResourceStream(stringBuilder.ToString());
						int skip = 2;
						StackTrace stackTrace = new StackTrace(skip, false);
						state ^= (num ^ -2069247232) - num2 | skip;
						skip -= 2;
						StackFrame frame = stackTrace.GetFrame(skip);
						int frameIndex = skip;
						if (frame == null)
						{
							stackTrace = new StackTrace();
							frameIndex = 1;
							frame = stackTrace.GetFrame(frameIndex);
						}
						MethodBase methodBase = (frame != null) ? frame.GetMethod() : null;
						state ^= skip + (-885935212 - num ^ num2);
						Type declaringType = (methodBase != null) ? methodBase.DeclaringType : null;
						if (frame == null)
						{
							state ^= (num ^ 2069080801) + num2;
						}
						bool flag = declaringType == typeof(RuntimeMethodHandle);
						state ^= -885935244 - num ^ num2;
						if (!flag)
						{
							flag = declaringType == null;
							if (flag)
							{
								if (IsTrustedCaller(stackTrace, frameIndex))
								{
									flag = false;
								}
								else
								{
									state ^= (2069080705 ^ num) + num2;
								}
							}
						}
						if (flag == (stackTrace != null))
						{
							state ^= 32;
						}
						state ^= -885933650 - num ^ num2 | 1 + skip;
						reader = new ResourceStreamReader(stream);
						// A zero prefix means entries carry their own key bytes, with the next
						// value giving a fixed length or -1 for a length stored per entry. A
						// nonzero prefix is the length of one key block shared by every entry.
						short prefix = (short)(reader.ReadInt16() ^ (short)~-(-~~-~-~(2087122928 + num - num2)));
						if (prefix == 0)
						{
							keyLength = (short)(reader.ReadInt16() ^ (short)(-~-~-~-~~-~(-2087145712 - num + num2)));
						}
						else
						{
							keyBlock = reader.ReadBytes(prefix);
						}
						AssemblyName assemblyName = GetAssemblyName(executingAssembly);
						publicKeyToken = GetPublicKeyToken(assemblyName);
						// callerSeed is consumed here, so only the first setup sees the value left
						// by the static constructor.
						key = callerSeed;
						callerSeed = 0;
						long ticks = TickCounter.GetTickCount();
						key ^= (int)ticks;
						key ^= (num ^ -325041972) - num2;
						key ^= -1668366494 - num + num2;
						int mixed = num ^ -282332630 ^ num2 ^ key;
						int hash = mixed * (2087141479 + num - num2) % (-909089225 - num ^ num2);
						int accumulator = 0;
						Enumerators.ValueIterator iterator = new Enumerators.ValueIterator((2069287738 ^ num) + num2);
						iterator.Seed = hash;
						IEnumerator<int> cursor = ((IEnumerable<int>)iterator).GetEnumerator();
						try
						{
							// Each of the seven values folds half of the running hash into an
							// accumulator and mixes both into hash, which is then added to the
							// key.
							while (cursor.MoveNext())
							{
								int current = cursor.Current;
								accumulator += hash >> 1;
								hash ^= accumulator + current;
							}
						}
						finally
						{
							if (cursor != null)
							{
								cursor.Dispose();
							}
						}
						key ^= (2086748840 + num ^ num2) + -~-~~-~-~-~(-885935648 - num - num2);
						key ^= -~-~~-(-~~(1884642366 ^ num ^ num2));
						key += hash;
						state = state & -1818700872 - num + num2 ^ (num ^ -2069247418) - num2;
						cachedKey = key;
						if (((int)callerFlags & ~-~-(-~~-~-~(-2087136200 - num ^ num2))) == 0)
						{
							state = num + 2087180148 - num2;
						}
					}
					else
					{
						key = cachedKey;
					}
					// For this state value, a fixed three-character string is returned instead of
					// any resource data.
					if (state == -2087092224 - num + num2)
					{
						char[] marker = new char[3];
						marker[0] = (char)(num + 2087136274 - num2);
						marker[1] = '0';
						marker[2] = (char)((2069287772 ^ num) + num2);
						return new string(marker);
					}
					// The token and the key together give the stream offset of the entry.
					int position = token ^ num + -1023072622 - num2 ^ key;
					position ^= -1870078348 - num + num2;
					reader.GetStream().Position = position;
					if (keyBlock != null)
					{
						block = keyBlock;
					}
					else
					{
						short length;
						// With keyLength -1, the length is read from the entry itself and masked
						// with the position.
						if (keyLength == -1)
						{
							length = (short)(reader.ReadInt16() ^ num + 2087150004 - num2 ^ position);
						}
						else
						{
							length = keyLength;
						}
						if (length == 0)
						{
							block = null;
						}
						else
						{
							block = reader.ReadBytes(length);
							for (int i = 0; i != block.Length; i++)
							{
								// Key bytes are unmasked with cachedKey taken low byte first:
								// shifts 0, 8, 16 and 24 for i = 0 to 3, then repeating.
								block[i] ^= (byte)(cachedKey >> ((i & 3) << 3));
							}
						}
					}
					header = reader.ReadInt32() ^ position ^ ~-~-~-(-~~-~((-1781585454 ^ num) + num2)) ^ key;
					// This header marks a redirect entry: its next four bytes, reordered and
					// masked, name another token, and the loop runs again from the cache check.
					if (header == (885935340 + num ^ num2))
					{
						byte[] redirect = reader.ReadBytes(4);
						token = 1958402346 - num - num2 ^ key;
						token = (redirect[2] | redirect[3] << 16 | redirect[0] << 8 | redirect[1] << 24) ^ -token;
						redirected = true;
						continue;
					}
					expected = num + 2087691316 ^ num2;
					// state is copied while locked; the checks after the lock use this copy.
					snapshot = state;
					flagsWord = header;
					check = snapshot - 12;
					// The masked header is the payload length; flagsWord keeps the unmasked value
					// for the flag tests below.
					header &= -617499885 - num - num2;
					data = reader.ReadBytes(header);
					tokenBytes = publicKeyToken;
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(concurrentDictionary);
					}
				}
				break;
			}
			// Flag bits select single-byte characters, compression, and whether the result may be
			// cached.
			bool isAscii = (flagsWord & (-78195916 ^ num) + num2) != 0;
			bool isCompressed = (flagsWord & -349064428 - num - num2) != 0;
			bool skipCache = (flagsWord & (num + -1134089286 ^ num2)) != 0;
			byte salt = block[1];
			int dataLength = data.Length;
			// previous and generator are seeded from key bytes and the payload length, so the same
			// data under another length decodes differently.
			byte previous = (byte)(dataLength + 11 ^ salt + 7);
			uint generator = (block[0] | (uint)block[2] << 8) + ((uint)previous << 3);
			ushort word = 0;
			// A linear congruential generator advances on every even index, and its upper 16 bits
			// supply two mask bytes, low byte first. Each output byte also XORs in salt and the
			// previous ciphertext byte plus 3, chaining every byte to the one before it.
			for (int j = 0; j < dataLength; j++)
			{
				if ((1 & j) == 0)
				{
					generator = generator * (uint)((num ^ -2069172023) - num2) + (uint)(2089135607 + num ^ num2);
					word = (ushort)(generator >> 16);
				}
				byte low = (byte)word;
				word >>= 8;
				byte current = data[j];
				data[j] = (byte)(salt ^ current ^ previous + 3 ^ low);
				previous = current;
			}
			// When exactly one of these conditions holds, the assembly's public key token, each
			// byte rotated left by 3, is XORed over the payload in an eight-byte cycle.
			if ((tokenBytes != null) != (snapshot != expected))
			{
				for (int k = 0; k < header; k++)
				{
					byte b = tokenBytes[k & 7];
					b = (byte)(b << 3 | b >> 5);
					data[k] = (byte)(data[k] ^ b);
				}
			}
			int size;
			byte[] result;
			if (!isCompressed)
			{
				size = header;
				result = data;
			}
			else
			{
				// Compressed payloads start with the output size in reordered bytes: data[2] is
				// bits 0-7, data[3] bits 8-15, data[0] bits 16-23 and data[1] bits 24-31. The
				// compressed stream follows at offset 4.
				size = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
				result = new byte[size];
				Decompress(data, 4, result);
			}
			// Single-byte text widens each byte to a char; otherwise the bytes are read as UTF-16
			// little-endian. A failed state check also forces the UTF-16 path.
			if (isAscii && check == expected - 12)
			{
				char[] chars = new char[size];
				for (int m = 0; m < size; m++)
				{
					chars[m] = (char)result[m];
				}
				text = new string(chars);
			}
			else
			{
				text = Encoding.Unicode.GetString(result, 0, result.Length);
			}
			check += -2087136059 - num + num2 + (3 & check) << 5;
			// Both sides apply the same arithmetic, so a snapshot equal to expected passes. Any
			// other state replaces the text with a number formatted from the token and header.
			if (check != expected - 12 + ((num ^ -2069287861) - num2 + (expected - 12 & 3) << 5))
			{
				int fallback = token + header ^ 886871908 + num + num2 ^ check & (-885936617 - num ^ num2);
				StringBuilder format = new StringBuilder();
				int formatChar = 885935428 + num + num2;
				format.Append((char)(byte)formatChar);
				text = fallback.ToString(format.ToString());
			}
			if (!skipCache & cacheResult)
			{
				// Interning lets every lookup of a token return the same string instance.
				text = string.Intern(text);
				cache[token] = text;
				// When the cache reaches 39 entries, the stream and key material are released; a
				// later miss would go through the lazy setup above again.
				if (cache.Count == 39)
				{
					bool lockTaken = false;
					ConcurrentDictionary<int, string> concurrentDictionary = cache;
					try
					{
						Monitor.Enter(concurrentDictionary, ref lockTaken);
						if (reader != null)
						{
							reader.Close();
							reader = null;
							keyBlock = null;
							publicKeyToken = null;
						}
					}
					finally
					{
						if (lockTaken)
						{
							Monitor.Exit(concurrentDictionary);
						}
					}
				}
			}
			return text;
		}

		/// <summary>
		/// Falls back to parsing FullName if GetName throws.
		/// </summary>
		private static AssemblyName GetAssemblyName(Assembly assembly)
		{
			try
			{
				return assembly.GetName();
			}
			catch
			{
				return new AssemblyName(assembly.FullName);
			}
		}

		private static byte[] GetPublicKeyToken(AssemblyName assemblyName)
		{
			byte[] array = assemblyName.GetPublicKeyToken();
			// An empty token is treated as no token, which the null test before the token XOR step
			// relies on.
			if (array != null && array.Length == 0)
			{
				array = null;
			}
			return array;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool IsTrustedCaller(StackTrace stackTrace, int index)
		{
			// Returns true when the next frame's assembly has an eight-byte public key token with
			// particular first and last bytes, or when any later frame belongs to this assembly.
			// Otherwise it returns false once the frames run out.
			StackFrame frame = stackTrace.GetFrame(++index);
			Assembly assembly = (frame != null) ? frame.GetMethod()?.DeclaringType?.Assembly : null;
			if (assembly != null)
			{
				byte[] array = GetPublicKeyToken(GetAssemblyName(assembly));
				if (array != null && array.Length == 8 && array[0] == 183 && array[7] == 137)
				{
					return true;
				}
			}
			while (true)
			{
				frame = stackTrace.GetFrame(++index);
				if (frame == null)
				{
					return false;
				}
				assembly = frame.GetMethod()?.DeclaringType?.Assembly;
				if (assembly != null && assembly == typeof(StringResolver).Assembly)
				{
					return true;
				}
			}
		}

		/// <summary>
		/// LZ-style decoder: a control byte is read before every eight items, and its bits, lowest
		/// first, mark a literal (0) or a back-reference (1). A reference is two bytes, with length
		/// equal to the first byte shifted right by 2 plus 3 and distance equal to the low 10 bits
		/// of both. For example, bytes 0x08 0x05 copy 5 bytes from 5 back.
		/// </summary>
		private static void Decompress(byte[] source, int offset, byte[] target)
		{
			int num = 0;
			int num2 = 0;
			int num3 = 128;
			int length = target.Length;
			while (num < length)
			{
				num3 <<= 1;
				if (num3 == 256)
				{
					num3 = 1;
					num2 = source[offset++];
				}
				if ((num2 & num3) == 0)
				{
					target[num++] = source[offset++];
					continue;
				}
				int count = (source[offset] >> 2) + 3;
				int distance = ((source[offset] << 8) | source[offset + 1]) & 0x3FF;
				offset += 2;
				int from = num - distance;
				if (from < 0)
				{
					// A reference before the start of the output stops decoding, leaving the rest
					// of target zero.
					return;
				}
				// Source and destination may overlap, so a distance smaller than the length
				// repeats recent bytes.
				while (--count >= 0 && num < length)
				{
					target[num++] = target[from++];
				}
			}
		}
	}
}
