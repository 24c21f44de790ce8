using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using static StringDecoder.DecodingProvider;

namespace Licensing
{
	internal sealed partial class CodeGenerator
	{
		internal partial class DiskSerialReader
		{
			internal static string GetDiskSerial()
			{
				try
				{
					int driveCount = 16;
					// Drives 0 to 15 are tried in order, and the first one that yields a non-empty
					// serial wins.
					for (int drive = 0; drive < driveCount; drive++)
					{
						string devicePath = Decode(373717013 ^ 373716853) + drive.ToString();
						IntPtr handle;
						if (Environment.OSVersion.Platform == PlatformID.Win32NT)
						{
							handle = DiskSerialReader.CreateFile(devicePath, 0U, 3, IntPtr.Zero, 3, 0, IntPtr.Zero);
						}
						else
						{
							handle = DiskSerialReader.CreateFile(Decode(1606934006 ^ 721216873 ^ 1966815001), 0U, 0, IntPtr.Zero, 1, 0, IntPtr.Zero);
						}
						if ((int)handle != -1)
						{
							CodeGenerator.NativeEntry query = default(CodeGenerator.NativeEntry);
							query.PropertyId = CodeGenerator.ModuleInfo.StorageDeviceProperty;
							query.QueryType = CodeGenerator.StorageQueryType.PropertyStandardQuery;
							uint querySize = (uint)Marshal.SizeOf(typeof(CodeGenerator.NativeEntry));
							IntPtr queryBuffer = Marshal.AllocHGlobal((int)querySize);
							Marshal.StructureToPtr<CodeGenerator.NativeEntry>(query, queryBuffer, true);
							IntPtr outputBuffer = Marshal.AllocHGlobal(1024);
							uint bytesReturned = 0U;
							// Input is the query struct built above and output is a fixed
							// 1024-byte buffer. If the call fails, the drive is skipped rather
							// than treated as an error.
							if (DiskSerialReader.DeviceIoControl(handle, 2954240U, queryBuffer, querySize, outputBuffer, 1024U, ref bytesReturned, IntPtr.Zero))
							{
								CodeGenerator.NativeRecord descriptor = (CodeGenerator.NativeRecord)Marshal.PtrToStructure(outputBuffer, typeof(CodeGenerator.NativeRecord));
								long bufferAddress = outputBuffer.ToInt64();
								string serial = string.Empty;
								if (descriptor.SerialNumberOffset != 0U)
								{
									// The offset counts from the start of the output buffer, and the
									// serial is read there as a null-terminated ANSI string. A zero
									// offset leaves the serial empty, so the next drive is tried.
									serial = Marshal.PtrToStringAnsi((IntPtr)(bufferAddress + descriptor.SerialNumberOffset));
								}
								if (serial != null && serial.Length > 0)
								{
									// These frees are repeated here because returning early skips
									// the shared cleanup below.
									Marshal.FreeHGlobal(outputBuffer);
									Marshal.FreeHGlobal(queryBuffer);
									DiskSerialReader.CloseHandle(handle);
									return serial;
								}
							}
							Marshal.FreeHGlobal(outputBuffer);
							Marshal.FreeHGlobal(queryBuffer);
						}
						DiskSerialReader.CloseHandle(handle);
					}
				}
				catch
				{
				}
				// This fallback is returned when no drive gives a serial or when anything in the
				// loop throws.
				return Decode(-2100553004 ^ -2100554378);
			}

			[DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
			private static extern IntPtr CreateFile(string fileName, uint desiredAccess, uint shareMode, IntPtr securityAttributes, uint creationDisposition, uint flagsAndAttributes, IntPtr templateFile);

			[DllImport("kernel32.dll", SetLastError = true)]
			private static extern bool DeviceIoControl(IntPtr device, uint controlCode, IntPtr inBuffer, uint inBufferSize, IntPtr outBuffer, uint outBufferSize, ref uint bytesReturned, IntPtr overlapped);

			[DllImport("kernel32.dll", SetLastError = true)]
			private static extern bool CloseHandle(IntPtr handle);
		}

		internal sealed class HardwareFingerprint
		{
			/// <summary>
			/// Both fields get defaults first, so if random generation throws, the object still has
			/// an empty key and a keyXml value.
			/// </summary>
			public HardwareFingerprint()
			{
				this.SetKeyBytes(new byte[0]);
				this.keyXml = Decode(1827875224 ^ 1240277262);
				try
				{
					RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider();
					this.SetKeyBytes(new byte[32]);
					rngcryptoServiceProvider.GetBytes(this.GetKeyBytes());
					this.rsaKey = new CodeGenerator.PkcsRsaProvider();
					this.SetIsEncoded(false);
				}
				catch
				{
				}
			}

			/// <summary>
			/// A file of exactly 32 bytes is taken as raw key bytes and marked encoded. Any other
			/// file is read as one text line "base64|xml". Errors are swallowed, so fields set
			/// before the failure stay changed.
			/// </summary>
			internal void LoadFromFile(string path)
			{
				try
				{
					FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					BinaryReader binaryReader = new BinaryReader(fileStream);
					bool loaded = false;
					if (binaryReader.BaseStream.Length == 32L)
					{
						this.SetKeyBytes(binaryReader.ReadBytes((int)binaryReader.BaseStream.Length));
						loaded = true;
						this.SetIsEncoded(true);
					}
					binaryReader.Close();
					fileStream.Close();
					if (!loaded)
					{
						this.SetIsEncoded(false);
						using (StreamReader streamReader = new StreamReader(path))
						{
							string[] parts = streamReader.ReadLine().Split(new char[]
							{
								'|'
							});
							this.SetKeyBytes(Convert.FromBase64String(parts[0]));
							this.keyXml = parts[1];
							this.rsaKey = new CodeGenerator.PkcsRsaProvider();
							this.GetRsa().FromXmlString(this.keyXml);
							// When the loaded text differs in length from the provider's public
							// export, keyXml is rewritten from the provider with true. After that
							// it matches the provider's own output.
							if (this.keyXml.Length != this.GetRsa().ToXmlString(false).Length)
							{
								this.keyXml = this.GetRsa().ToXmlString(true);
							}
						}
					}
				}
				catch
				{
				}
			}

			/// <summary>
			/// The branch is chosen by trimmed length: empty gives a fresh random key, 32 chars
			/// gives raw bytes, 96 chars gives decimal triplets, and anything else is parsed as
			/// "base64|xml". A null key throws at Trim and is swallowed, leaving the state
			/// unchanged.
			/// </summary>
			internal void ImportKey(string key)
			{
				try
				{
					key = key.Trim();
					try
					{
						if (key == string.Empty || key.Length == 0)
						{
							RNGCryptoServiceProvider rngcryptoServiceProvider = new RNGCryptoServiceProvider();
							this.SetKeyBytes(new byte[32]);
							rngcryptoServiceProvider.GetBytes(this.GetKeyBytes());
							this.rsaKey = new CodeGenerator.PkcsRsaProvider();
							this.SetIsEncoded(false);
						}
						else if (key.Length == 32)
						{
							this.SetKeyBytes(new byte[32]);
							for (int i = 0; i < 32; i++)
							{
								// The cast keeps only the low 8 bits, so a char above 255 wraps.
								// For example, U+0100 becomes 0. This branch leaves isEncoded as
								// it was.
								this.GetKeyBytes()[i] = (byte)key.ToCharArray()[i];
							}
						}
						else if (key.Length == 96)
						{
							this.SetKeyBytes(new byte[32]);
							for (int j = 0; j < 32; j++)
							{
								// Each byte is three decimal digits, e.g. "007255..." gives 7,
								// 255. A group above 255 or with non-digits throws, and the catch
								// below replaces the key with random bytes.
								this.GetKeyBytes()[j] = Convert.ToByte(key.Substring(j * 3, 3));
							}
							this.SetIsEncoded(true);
						}
						else
						{
							this.SetIsEncoded(false);
							string[] parts = key.Split(new char[]
							{
								'|'
							});
							this.SetKeyBytes(Convert.FromBase64String(parts[0]));
							this.keyXml = parts[1];
							this.rsaKey = new CodeGenerator.PkcsRsaProvider();
							this.GetRsa().FromXmlString(this.keyXml);
							if (this.keyXml.Length != this.GetRsa().ToXmlString(false).Length)
							{
								this.keyXml = this.GetRsa().ToXmlString(true);
							}
						}
					}
					catch
					{
						// On any parse failure the key becomes 32 random bytes and the provider is
						// reloaded from whatever keyXml held before.
						RNGCryptoServiceProvider rngcryptoServiceProvider2 = new RNGCryptoServiceProvider();
						this.SetKeyBytes(new byte[32]);
						rngcryptoServiceProvider2.GetBytes(this.GetKeyBytes());
						this.rsaKey = new CodeGenerator.PkcsRsaProvider();
						this.GetRsa().FromXmlString(this.keyXml);
						this.SetIsEncoded(false);
					}
				}
				catch
				{
				}
			}

			internal void SaveToFile(string path)
			{
				try
				{
					using (StreamWriter streamWriter = new StreamWriter(path))
					{
						// LoadFromFile and the text branch of ImportKey split on '|'. The
						// separator written here must match that for a saved key to load again.
						streamWriter.Write(Convert.ToBase64String(this.GetKeyBytes()) + Decode(350662955 ^ 350666399) + this.keyXml);
					}
				}
				catch
				{
				}
			}

			public override string ToString()
			{
				return Convert.ToBase64String(this.GetKeyBytes()) + Decode(1776751461 ^ -446352096 ^ -1937626639) + this.keyXml;
			}

			public string ExportKeyString()
			{
				try
				{
					// This uses the provider's public export, unlike ToString, which emits the
					// stored keyXml. If that export fails, only the base64 key is returned.
					return Convert.ToBase64String(this.GetKeyBytes()) + Decode(-1569123336 ^ -1569121204) + this.GetRsa().ToXmlString(false);
				}
				catch
				{
					return Convert.ToBase64String(this.GetKeyBytes());
				}
			}

			public byte[] GetKeyBytes()
			{
				return this.keyBytes;
			}

			public void SetKeyBytes(byte[] value)
			{
				this.keyBytes = value;
			}

			public bool GetIsEncoded()
			{
				return this.isEncoded;
			}

			public void SetIsEncoded(bool value)
			{
				this.isEncoded = value;
			}

			/// <summary>
			/// Returns an empty array on any I/O error, never null.
			/// </summary>
			private static byte[] ReadFileBytes(string path)
			{
				try
				{
					byte[] array = null;
					FileStream fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
					try
					{
						array = new byte[fileStream.Length];
						fileStream.Read(array, 0, array.Length);
					}
					finally
					{
						fileStream.Close();
					}
					return array;
				}
				catch
				{
				}
				return new byte[0];
			}

			/// <summary>
			/// A null argument throws inside this try and is swallowed. The object then keeps empty
			/// key bytes, and GetRsa creates a provider when first called.
			/// </summary>
			public HardwareFingerprint(CodeGenerator.PkcsRsaProvider rsa)
			{
				this.SetKeyBytes(new byte[0]);
				this.keyXml = Decode(1827875224 ^ 1240277262);
				try
				{
					if (rsa == null)
					{
						throw new ArgumentNullException(Decode(373717013 ^ 373716911));
					}
					this.SetRsa(rsa);
					this.SetIsEncoded(false);
				}
				catch
				{
				}
			}

			/// <summary>
			/// The provider is created lazily, so this returns a provider even if none was set or
			/// loaded.
			/// </summary>
			public CodeGenerator.PkcsRsaProvider GetRsa()
			{
				try
				{
					if (this.rsaKey == null)
					{
						this.rsaKey = new CodeGenerator.PkcsRsaProvider();
					}
				}
				catch
				{
				}
				return this.rsaKey;
			}

			public void SetRsa(CodeGenerator.PkcsRsaProvider value)
			{
				this.rsaKey = value;
			}

			/// <summary>
			/// Any exception is reported as false, so false means either a failed check or an error
			/// during checking.
			/// </summary>
			internal static bool VerifySignature(CodeGenerator.PkcsRsaProvider rsa, byte[] data, byte[] signature)
			{
				try
				{
					return rsa.VerifySignature(data, signature);
				}
				catch
				{
				}
				return false;
			}

			private CodeGenerator.PkcsRsaProvider rsaKey;

			private byte[] keyBytes;

			private string keyXml;

			private bool isEncoded;
		}

		internal sealed class Crc32
		{
			private Crc32()
			{
			}

			/// <summary>
			/// 3988292384 is 0xEDB88320, the reflected CRC-32 polynomial. The table stays empty
			/// until one of the Initialize methods runs.
			/// </summary>
			static Crc32()
			{
				CodeGenerator.Crc32.crcTable = new uint[256];
				CodeGenerator.Crc32.polynomial = 3988292384U;
			}

			public static bool GetTableReady()
			{
				return CodeGenerator.Crc32.isTableReady;
			}

			public static uint GetPolynomial()
			{
				return CodeGenerator.Crc32.polynomial;
			}

			/// <summary>
			/// Only the first call takes effect. Later calls, even with a different polynomial,
			/// return without changing the table.
			/// </summary>
			public static void InitializeTable(uint value)
			{
				if (CodeGenerator.Crc32.isTableReady)
				{
					return;
				}
				CodeGenerator.Crc32.polynomial = value;
				for (uint index = 0U; index < 256U; index += 1U)
				{
					uint entry = index;
					for (uint bit = 8U; bit > 0U; bit -= 1U)
					{
						if ((entry & 1U) != 0U)
						{
							entry = entry >> 1 ^ CodeGenerator.Crc32.polynomial;
						}
						else
						{
							entry >>= 1;
						}
					}
					CodeGenerator.Crc32.crcTable[(int)index] = entry;
				}
				CodeGenerator.Crc32.isTableReady = true;
			}

			public static void InitializeTableFromInt32(int value)
			{
				// Reinterprets the bits unchanged, e.g. -306674912 becomes 0xEDB88320.
				uint converted = BitConverter.ToUInt32(BitConverter.GetBytes(value), 0);
				CodeGenerator.Crc32.InitializeTable(converted);
			}

			public static void InitializeTableFromInt64(long value)
			{
				// Keeps the low 32 bits, e.g. 0x1EDB88320 becomes 0xEDB88320.
				uint converted = (uint)(value & uint.MaxValue);
				CodeGenerator.Crc32.InitializeTable(converted);
			}

			public static void InitializeDefaultTable()
			{
				CodeGenerator.Crc32.InitializeTable(3988292384U);
			}

			public static byte[] ComputeCrc(byte[] data)
			{
				// Callers must initialise a table first. Using an empty table would give wrong
				// checksums silently.
				if (!CodeGenerator.Crc32.isTableReady)
				{
					throw new InvalidOperationException(Decode(-1581555754 ^ 1116476230 ^ -482917548));
				}
				uint length = (uint)data.Length;
				uint crc = uint.MaxValue;
				for (uint index = 0U; index < length; index += 1U)
				{
					// Reflected, table-driven update: the low byte of crc, XORed with the data
					// byte, selects the table entry.
					crc = (crc >> 8 ^ CodeGenerator.Crc32.crcTable[data[(int)index] ^ (int)(crc & 255U)]);
				}
				// The final XOR means empty input gives four zero bytes. With the default table,
				// ASCII "123456789" gives 0xCBF43926, returned in BitConverter byte order (26 39
				// F4 CB on little-endian machines).
				return BitConverter.GetBytes(crc ^ uint.MaxValue);
			}

			public static byte[] ComputeAsciiCrc(string text)
			{
				return CodeGenerator.Crc32.ComputeEncodedCrc(text, Encoding.ASCII);
			}

			public static string ComputeCrcHex(string text)
			{
				string hex = "";
				byte[] crc = CodeGenerator.Crc32.ComputeEncodedCrc(text, Encoding.ASCII);
				// Bytes are appended in array order, so the text follows BitConverter order, not
				// the CRC's numeric order.
				for (int i = 0; i < crc.Length; i++)
				{
					hex += crc[i].ToString(Decode(-999560382 ^ -999562702));
				}
				return hex;
			}

			public static byte[] ComputeEncodedCrc(string text, Encoding encoding)
			{
				return CodeGenerator.Crc32.ComputeCrc(encoding.GetBytes(text));
			}

			private static uint[] crcTable;

			private static uint polynomial;

			private static bool isTableReady;
		}

		internal sealed class KeyValueConfig
		{
			public KeyValueConfig(string[] lines)
			{
				this.entries = new Hashtable();
				Regex entrySplitter = new Regex(Decode(unchecked(-753105858 + -1684102112) ^ 1857763376), RegexOptions.Compiled);
				Regex valueCleaner = new Regex(Decode(2098486730 << 2 ^ -195991642), RegexOptions.Compiled);
				string key = null;
				foreach (string line in lines)
				{
					// A line splits into at most three parts. One part is a value for a pending
					// key, two parts set a pending key, and three parts carry the key and value on
					// one line.
					string[] parts = entrySplitter.Split(line, 3);
					switch (parts.Length)
					{
					case 1:
						// A one-part line with no pending key is ignored.
						if (key != null)
						{
							// The first value for a key wins, and later duplicates are dropped.
							if (!this.entries.Contains(key))
							{
								parts[0] = valueCleaner.Replace(parts[0], Decode(unchecked(-2004244473 - 1857746350) ^ 432972525));
								this.entries.Add(key, parts[0]);
							}
							key = null;
						}
						break;
					case 2:
						if (key != null && !this.entries.Contains(key))
						{
							this.entries.Add(key, Decode(-988157294 ^ -988158290));
						}
						key = parts[1];
						break;
					case 3:
						if (key != null && !this.entries.Contains(key))
						{
							this.entries.Add(key, Decode(unchecked(-753105858 + -1684102112) ^ 1857758306));
						}
						key = parts[1];
						if (!this.entries.Contains(key))
						{
							parts[2] = valueCleaner.Replace(parts[2], Decode(-829704949 ^ -829708865));
							this.entries.Add(key, parts[2]);
						}
						key = null;
						break;
					}
				}
				// A key still pending at the end gets the fallback value.
				if (key != null && !this.entries.Contains(key))
				{
					this.entries.Add(key, Decode(-1067732795 ^ -1067729671));
				}
			}

			/// <summary>
			/// A missing key gives null.
			/// </summary>
			public string GetEntry(string key)
			{
				return (string)this.entries[key];
			}

			private Hashtable entries;
		}

		internal sealed class ExportBuilder
		{
			public ExportBuilder(TextReader textReader) : this(textReader, CodeGenerator.IniParseOptions.Standard)
			{
			}

			public ExportBuilder(TextReader textReader, CodeGenerator.IniParseOptions options)
			{
				this.sections = new CodeGenerator.SectionCollection();
				this.comments = new ArrayList();
				this.ParseFrom(this.CreateReader(textReader, options));
			}

			public ExportBuilder(CodeGenerator.IniReader reader)
			{
				this.sections = new CodeGenerator.SectionCollection();
				this.comments = new ArrayList();
				this.ParseFrom(reader);
			}

			public ExportBuilder()
			{
				this.sections = new CodeGenerator.SectionCollection();
				this.comments = new ArrayList();
			}

			/// <summary>
			/// The stream stays open and remains its caller's.
			/// </summary>
			public ExportBuilder(Stream stream) : this(new StreamReader(stream))
			{
			}

			public ExportBuilder(string path) : this()
			{
				using (StreamReader streamReader = new StreamReader(path))
				{
					this.ParseFrom(this.CreateReader(streamReader, CodeGenerator.IniParseOptions.Standard));
				}
			}

			public CodeGenerator.SectionCollection GetSections()
			{
				return this.sections;
			}

			/// <summary>
			/// Only Key and Comment entries are written, and other kinds are skipped.
			/// </summary>
			public void Write(TextWriter textWriter)
			{
				CodeGenerator.IndentedWriter writer = new CodeGenerator.IndentedWriter(textWriter);
				foreach (string comment in this.comments)
				{
					writer.WriteComment(comment);
				}
				for (int sectionIndex = 0; sectionIndex < this.sections.Count; sectionIndex++)
				{
					CodeGenerator.IniSection section = this.sections.GetAt(sectionIndex);
					writer.WriteSection(section.Name, section.GetComment());
					for (int i = 0; i < section.GetItemCount(); i++)
					{
						CodeGenerator.IniEntry entry = section.GetItem(i);
						switch (entry.GetKind())
						{
						case CodeGenerator.IniEntryKind.Key:
							writer.WriteKey(entry.Name, entry.GetValue(), entry.GetComment());
							break;
						case CodeGenerator.IniEntryKind.Comment:
							writer.WriteComment(entry.GetComment());
							break;
						}
					}
				}
				writer.Close();
			}

			public void Save(string path)
			{
				StreamWriter streamWriter = new StreamWriter(path);
				this.Write(streamWriter);
				streamWriter.Close();
			}

			private void ParseFrom(CodeGenerator.IniReader reader)
			{
				// Comments must be reported so that Write can emit them again.
				reader.SetIgnoreComments(false);
				bool inSection = false;
				CodeGenerator.IniSection section = null;
				while (reader.Read())
				{
					switch (reader.GetEntryKind())
					{
					case CodeGenerator.IniEntryKind.Comment:
						// Comments before the first section belong to the file and are written
						// before all sections.
						if (!inSection)
						{
							this.comments.Add(reader.GetComment());
						}
						else
						{
							section.AddComment(reader.GetComment());
						}
						break;
					case CodeGenerator.IniEntryKind.Section:
						inSection = true;
						// A repeated section name replaces the earlier section and drops its keys.
						if (this.sections.Find(reader.Name) != null)
						{
							this.sections.Remove(reader.Name);
						}
						section = new CodeGenerator.IniSection(reader.Name, reader.GetComment());
						this.sections.Add(section);
						break;
					case CodeGenerator.IniEntryKind.Key:
						// Keys must follow a section header; one before it is a malformed line.
						if (section == null)
						{
							throw new CodeGenerator.ParseException(reader, "Key line before any section.");
						}
						section.SetKey(reader.Name, reader.GetValue(), reader.GetComment());
						break;
					}
				}
				reader.Close();
			}

			private CodeGenerator.IniReader CreateReader(TextReader textReader, CodeGenerator.IniParseOptions options)
			{
				CodeGenerator.IniReader reader = new CodeGenerator.IniReader(textReader);
				// Standard keeps the reader's default settings.
				switch (options)
				{
				case CodeGenerator.IniParseOptions.ColonDelimited:
					reader.SetAcceptCommentAfterKey(false);
					reader.SetAssignDelimiters(new char[]
					{
						':'
					});
					break;
				case CodeGenerator.IniParseOptions.KeysWithoutValues:
					reader.SetAcceptCommentAfterKey(false);
					reader.SetAcceptNoAssignmentOperator(true);
					break;
				}
				return reader;
			}

			private CodeGenerator.SectionCollection sections;

			private ArrayList comments;
		}

		[Serializable]
		internal sealed class ParseException : SystemException
		{
			/// <summary>
			/// Line and column are read from the reader when this is called, so they give the
			/// reader's position at that moment. After deserialization the reader is null, and both
			/// return 0.
			/// </summary>
			public int GetColumnNumber()
			{
				if (this.reader != null)
				{
					return this.reader.GetColumnNumber();
				}
				return 0;
			}

			public int GetLineNumber()
			{
				if (this.reader != null)
				{
					return this.reader.GetLineNumber();
				}
				return 0;
			}

			public override string Message
			{
				get
				{
					if (this.reader == null)
					{
						return base.Message;
					}
					return string.Format(CultureInfo.InvariantCulture, Decode(-1633398512 >> 3 ^ -204170594), new object[]
					{
						base.Message,
						this.GetLineNumber(),
						this.GetColumnNumber()
					});
				}
			}

			public ParseException()
			{
				this.detail = Decode(1669338065 ^ -967867923 ^ -1513127230);
			}

			public ParseException(string message, Exception innerException) : base(message, innerException)
			{
				this.detail = "";
			}

			public ParseException(string message) : base(message)
			{
				this.detail = message;
			}

			internal ParseException(CodeGenerator.IniReader reader, string message) : this(message)
			{
				this.reader = reader;
				this.detail = message;
			}

			private ParseException(SerializationInfo info, StreamingContext context) : base(info, context)
			{
				this.detail = "";
			}

			public override void GetObjectData(SerializationInfo info, StreamingContext context)
			{
				base.GetObjectData(info, context);
				if (this.reader != null)
				{
					info.AddValue(Decode(-500511438 ^ -500507618), this.reader.GetLineNumber());
					info.AddValue(Decode(1006725861 ^ 1006730145), this.reader.GetColumnNumber());
				}
			}

			private CodeGenerator.IniReader reader;

			private string detail;
		}

		internal class MarkerAttribute : Attribute
		{
			public MarkerAttribute(ulong value)
			{
			}
		}

		[CodeGenerator.MarkerAttribute(9223372036854775908UL)]
		internal partial class IniEntry
		{
			public IniEntry(string name, string value, CodeGenerator.IniEntryKind kind, string comment)
			{
				this.name = name;
				this.value = value;
				this.kind = kind;
				this.comment = comment;
			}

			public CodeGenerator.IniEntryKind GetKind()
			{
				return this.kind;
			}

			public void SetKind(CodeGenerator.IniEntryKind value)
			{
				this.kind = value;
			}

			public string GetValue()
			{
				return this.value;
			}

			public void SetValue(string value)
			{
				this.value = value;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public string GetComment()
			{
				return this.comment;
			}

			public void SetComment(string value)
			{
				this.comment = value;
			}

			private CodeGenerator.IniEntryKind kind;

			private string name;

			private string value;

			private string comment;
		}

		internal enum IniEntryKind
		{
			Section,
			Key,
			Comment
		}

		internal enum IniParseOptions
		{
			Standard,
			ColonDelimited,
			KeysWithoutValues
		}

		internal sealed class IniSection
		{
			public IniSection(string name, string comment)
			{
				this.name = name;
				this.comment = comment;
				this.items = new ArrayList();
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public string GetComment()
			{
				return this.comment;
			}

			public int GetItemCount()
			{
				return this.items.Count;
			}

			public CodeGenerator.IniEntry GetItem(int index)
			{
				return (CodeGenerator.IniEntry)this.items[index];
			}

			public void AddComment(string text)
			{
				this.items.Add(new CodeGenerator.IniEntry(null, null, CodeGenerator.IniEntryKind.Comment, text));
			}

			/// <summary>
			/// A key that is set again keeps its place and takes the new value and comment.
			/// </summary>
			public void SetKey(string name, string value, string comment)
			{
				CodeGenerator.IniEntry entry = this.FindKey(name);
				if (entry == null)
				{
					this.items.Add(new CodeGenerator.IniEntry(name, value, CodeGenerator.IniEntryKind.Key, comment));
					return;
				}
				entry.SetValue(value);
				entry.SetComment(comment);
			}

			/// <summary>
			/// A missing key gives null.
			/// </summary>
			public string GetValue(string key)
			{
				CodeGenerator.IniEntry entry = this.FindKey(key);
				if (entry == null)
				{
					return null;
				}
				return entry.GetValue();
			}

			private CodeGenerator.IniEntry FindKey(string key)
			{
				foreach (CodeGenerator.IniEntry entry in this.items)
				{
					if (entry.GetKind() == CodeGenerator.IniEntryKind.Key && entry.Name == key)
					{
						return entry;
					}
				}
				return null;
			}

			private string name;

			private string comment;

			private ArrayList items;
		}

		internal sealed class SectionCollection
		{
			public int Count
			{
				get
				{
					return this.sections.Count;
				}
			}

			public CodeGenerator.IniSection GetAt(int index)
			{
				return (CodeGenerator.IniSection)this.sections[index];
			}

			public void Add(CodeGenerator.IniSection section)
			{
				this.sections.Add(section);
			}

			public void Remove(string name)
			{
				this.sections.Remove(this.Find(name));
			}

			/// <summary>
			/// A missing name gives null.
			/// </summary>
			public CodeGenerator.IniSection Find(string name)
			{
				foreach (CodeGenerator.IniSection section in this.sections)
				{
					if (section.Name == name)
					{
						return section;
					}
				}
				return null;
			}

			private ArrayList sections = new ArrayList();
		}

		/// <summary>
		/// Reads INI text one entry at a time: blank lines are skipped, a line starting with ';' or
		/// '#' is a comment, "[name]" is a section and "name = value" is a key, each optionally
		/// followed by "; comment".
		/// </summary>
		internal sealed class IniReader
		{
			public IniReader(TextReader textReader)
			{
				this.textReader = textReader;
				this.ignoreComments = true;
				this.acceptCommentAfterKey = true;
				this.assignDelimiters = new char[]
				{
					'='
				};
			}

			public bool Read()
			{
				while (this.textReader != null)
				{
					string line = this.textReader.ReadLine();
					if (line == null)
					{
						this.Close();
						break;
					}
					this.lineNumber++;
					string text = line.Trim();
					if (text.Length == 0)
					{
						continue;
					}
					this.columnNumber = line.IndexOf(text[0]) + 1;
					this.name = null;
					this.value = null;
					this.comment = null;
					if (text[0] == ';' || text[0] == '#')
					{
						if (this.ignoreComments)
						{
							continue;
						}
						this.kind = CodeGenerator.IniEntryKind.Comment;
						this.comment = text.Substring(1).Trim();
						return true;
					}
					if (text[0] == '[')
					{
						int end = text.IndexOf(']');
						if (end < 0)
						{
							throw new CodeGenerator.ParseException(this, "Section line without ']'.");
						}
						this.kind = CodeGenerator.IniEntryKind.Section;
						this.name = text.Substring(1, end - 1).Trim();
						this.comment = CodeGenerator.IniReader.ReadComment(text.Substring(end + 1));
						return true;
					}
					this.kind = CodeGenerator.IniEntryKind.Key;
					int delimiter = text.IndexOfAny(this.assignDelimiters);
					if (delimiter < 0)
					{
						if (!this.acceptNoAssignmentOperator)
						{
							throw new CodeGenerator.ParseException(this, "Key line without an assignment.");
						}
						this.name = text;
						this.value = "";
						return true;
					}
					this.name = text.Substring(0, delimiter).Trim();
					this.value = text.Substring(delimiter + 1);
					int commentStart = this.acceptCommentAfterKey ? this.value.IndexOf(';') : -1;
					if (commentStart >= 0)
					{
						this.comment = CodeGenerator.IniReader.ReadComment(this.value.Substring(commentStart));
						this.value = this.value.Substring(0, commentStart);
					}
					this.value = this.value.Trim();
					return true;
				}
				return false;
			}

			private static string ReadComment(string text)
			{
				text = text.Trim();
				if (text.Length == 0 || text[0] != ';')
				{
					return null;
				}
				return text.Substring(1).Trim();
			}

			public CodeGenerator.IniEntryKind GetEntryKind()
			{
				return this.kind;
			}

			public string Name
			{
				get
				{
					return this.name;
				}
			}

			public string GetValue()
			{
				return this.value;
			}

			public string GetComment()
			{
				return this.comment;
			}

			public int GetLineNumber()
			{
				return this.lineNumber;
			}

			public int GetColumnNumber()
			{
				return this.columnNumber;
			}

			/// <summary>
			/// Ends the reading; the TextReader stays open and remains its caller's.
			/// </summary>
			public void Close()
			{
				this.textReader = null;
			}

			public void SetIgnoreComments(bool value)
			{
				this.ignoreComments = value;
			}

			public void SetAcceptCommentAfterKey(bool value)
			{
				this.acceptCommentAfterKey = value;
			}

			public void SetAssignDelimiters(char[] value)
			{
				this.assignDelimiters = value;
			}

			public void SetAcceptNoAssignmentOperator(bool value)
			{
				this.acceptNoAssignmentOperator = value;
			}

			private TextReader textReader;

			private bool ignoreComments;

			private bool acceptCommentAfterKey;

			private char[] assignDelimiters;

			private bool acceptNoAssignmentOperator;

			private CodeGenerator.IniEntryKind kind;

			private string name;

			private string value;

			private string comment;

			private int lineNumber;

			private int columnNumber;
		}

		/// <summary>
		/// Writes the lines that IniReader reads back, with a comment only where there is one.
		/// </summary>
		internal sealed class IndentedWriter
		{
			public IndentedWriter(TextWriter textWriter)
			{
				this.textWriter = textWriter;
			}

			public void WriteComment(string text)
			{
				this.textWriter.WriteLine("; " + text);
			}

			public void WriteSection(string name, string comment)
			{
				this.textWriter.WriteLine("[" + name + "]" + CodeGenerator.IndentedWriter.FormatComment(comment));
			}

			public void WriteKey(string name, string value, string comment)
			{
				this.textWriter.WriteLine(name + " = " + value + CodeGenerator.IndentedWriter.FormatComment(comment));
			}

			/// <summary>
			/// Flushes; the TextWriter stays open and remains its caller's.
			/// </summary>
			public void Close()
			{
				this.textWriter.Flush();
			}

			private static string FormatComment(string comment)
			{
				if (string.IsNullOrEmpty(comment))
				{
					return "";
				}
				return " ; " + comment;
			}

			private TextWriter textWriter;
		}
	}
}
