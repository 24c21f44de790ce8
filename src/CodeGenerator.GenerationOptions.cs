/*
 * Restores licence options from gzip-compressed documents that arrive as bytes or files. Each
 * loader decompresses the input, copies the result into a rewound MemoryStream, builds an
 * ExportBuilder, and passes it to ReadSettings or LoadLicenseSettings. Those methods copy keyed
 * values from one section into the properties and fall back to fixed defaults when a value is
 * absent or cannot be parsed. Signed input holds a payload and a signature, checked with the RSA
 * key of the supplied options' Fingerprint before the payload is loaded as an unsigned document.
 * The file loaders also decrypt six text fields with a key derived from the file name, and the
 * file ends with interop structs whose layout is set by their field order and marshalling
 * attributes.
 */
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
namespace Licensing
{
    internal sealed partial class CodeGenerator
    {
        internal sealed partial class GenerationOptions
        {
            /// <summary>
            /// Fills the options from one section of the builder, each value in its own try block
            /// so a bad entry falls back to that field's default without stopping the rest. The
            /// defaults differ: AllowOffline, AllowTrial, AutoSave and ShowPreview become true,
            /// SchemaVersion and IndentWidth become 1, GracePeriodDays becomes 5, and the other
            /// flags become false.
            /// </summary>
            public void ReadSettings(CodeGenerator.ExportBuilder builder) {
                // Every value below is read from this one section; LoadLicenseSettings looks up
                // the same section with the identical argument.
                CodeGenerator.IniSection section = builder.GetSections().Find(StringDecoder.DecodingProvider.Decode(183762857 ^ 183748613));
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(-894851554 ^ -894858812)) != null && section.GetValue(StringDecoder.DecodingProvider.Decode(-2006637485 ^ -320600439 ^ 1686179072)).Length > 0)
                        this.IsModified = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(~-415802907 ^ 415795648)));
                } catch {
                    // A value that bool.Parse rejects, such as "yes", lands here and leaves the
                    // flag false.
                    this.IsModified = false;
                }
                try {
                    // When the key is absent, ActivationDate keeps whatever it held before this
                    // call, since no default is assigned.
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(1178752158 ^ 1178756250)) != null) {
                        // The value is cut as a packed digit string: characters 0–3 give the year,
                        // 4–5 the month and 6–7 the day. A value shorter than eight characters,
                        // non-digits, or an impossible month or day throws, and the empty catch
                        // leaves ActivationDate unchanged.
                        string year = section.GetValue(StringDecoder.DecodingProvider.Decode(-1037648770 ^ -1037661062)).Substring(0, 4);
                        string month = section.GetValue(StringDecoder.DecodingProvider.Decode(1776751461 ^ -446352096 ^ -1937631679)).Substring(4, 2);
                        string day = section.GetValue(StringDecoder.DecodingProvider.Decode(-615630299 << 4 ^ -1260154284)).Substring(6, 2);
                        this.ActivationDate = new DateTime(Convert.ToInt32(year), Convert.ToInt32(month), Convert.ToInt32(day));
                    }
                } catch { }
                // This call has no try block, so any exception from ImportKey or from the lookup
                // leaves ReadSettings, and the fields after it keep their earlier values.
                this.Fingerprint.ImportKey(section.GetValue(StringDecoder.DecodingProvider.Decode(1110630523 ^ 1110625073)));
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(-1822354355 ^ 916187366 ^ -1510289581)) != null)
                        this.IsValid = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(1238213970 << 1 ^ -1818527396)));
                    else
                        this.IsValid = false;
                } catch {
                    this.IsValid = false;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(~1467853658 ^ -1467843685)) != null)
                        this.RequiresActivation = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(-2100553004 ^ -2100546070)));
                    else
                        this.RequiresActivation = false;
                } catch {
                    this.RequiresActivation = false;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(146987422 ^ 146994938)) != null)
                        this.AllowOffline = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(unchecked(-1274481614 - -776609753) ^ -497861777)));
                    else
                        this.AllowOffline = true;
                } catch {
                    this.AllowOffline = true;
                }
                try {
                    // AllowTrial defaults to true when missing or unparsable, unlike IsValid and
                    // RequiresActivation, which default to false.
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(1238213970 << 1 ^ -1818532562)) != null)
                        this.AllowTrial = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(unchecked(-1570454508 + -994022215) ^ 1730486087)));
                    else
                        this.AllowTrial = true;
                } catch {
                    this.AllowTrial = true;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(-1503497163 ^ -1503503487)) != null)
                        this.AutoSave = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(-1633398512 >> 3 ^ -204167786)));
                    else
                        this.AutoSave = true;
                } catch {
                    this.AutoSave = true;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(469413252 ^ 469408174)) != null)
                        this.AutoRecover = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(-1822354355 ^ 916187366 ^ -1510291327)));
                    else
                        this.AutoRecover = false;
                } catch {
                    this.AutoRecover = false;
                }
                try {
                    // Enum.Parse also accepts a numeric string, so "3" yields (IStyleProvider)3
                    // even though only Trial_Days is declared; a name that matches no member
                    // throws and falls back to Trial_Days.
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(unchecked(-1570454508 + -994022215) ^ 1730479277)) != null)
                        this.DefaultStyle = (LicenseEnums.IStyleProvider)Enum.Parse(typeof(LicenseEnums.IStyleProvider), section.GetValue(StringDecoder.DecodingProvider.Decode(-1451580552 ^ -1451583720)));
                    else
                        this.DefaultStyle = LicenseEnums.IStyleProvider.Trial_Days;
                } catch {
                    this.DefaultStyle = LicenseEnums.IStyleProvider.Trial_Days;
                }
                try {
                    // Convert.ToInt32 throws on text such as "v2" or on values beyond the int
                    // range, and the catch then sets SchemaVersion to 1.
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(~-1386809184 ^ 1386820557)) != null)
                        this.SchemaVersion = Convert.ToInt32(section.GetValue(StringDecoder.DecodingProvider.Decode(-1259625962 ^ -1259628924)));
                    else
                        this.SchemaVersion = 1;
                } catch {
                    this.SchemaVersion = 1;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(-702024547 ^ 578456475 ^ -195212252)) != null)
                        this.IsFloating = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(unchecked(-293004625 - -821318751) ^ 528309292)));
                    else
                        this.IsFloating = false;
                } catch {
                    this.IsFloating = false;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(242793803 >> 6 ^ 3789205)) != null)
                        this.ShowPreview = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(-697976480 ^ -697988608)));
                    else
                        this.ShowPreview = true;
                } catch {
                    this.ShowPreview = true;
                }
                // ShowPreview must already be set, because it chooses the key source. With false,
                // keyBytes comes from a Base64 value in the section, and a missing or malformed
                // value throws out of ReadSettings since this step has no try block. Otherwise
                // keyBytes comes from a newly created HardwareFingerprint.
                if (this.ShowPreview == false)
                    this.keyBytes = Convert.FromBase64String(section.GetValue(StringDecoder.DecodingProvider.Decode(-1302169820 ^ -1302183692)));
                else
                    this.keyBytes = new CodeGenerator.HardwareFingerprint().GetKeyBytes();
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(1243163813 ^ 1243160333)) != null)
                        this.HasIcon = bool.Parse(section.GetValue(StringDecoder.DecodingProvider.Decode(205712463 ^ 205709287)));
                    else
                        this.HasIcon = false;
                } catch {
                    this.HasIcon = false;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(-615630299 << 4 ^ -1260153924)) != null)
                        this.IndentWidth = Convert.ToInt32(section.GetValue(StringDecoder.DecodingProvider.Decode(469413252 ^ 469408872)));
                    else
                        this.IndentWidth = 1;
                } catch {
                    this.IndentWidth = 1;
                }
                try {
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(~545179805 ^ -545192578)) != null)
                        this.GracePeriodDays = Convert.ToInt32(section.GetValue(StringDecoder.DecodingProvider.Decode(469413252 ^ 469409688)));
                    else
                        this.GracePeriodDays = 5;
                } catch {
                    this.GracePeriodDays = 5;
                }
                try {
                    // GetValue returning null leaves Comment null; the empty string is assigned
                    // only when the lookup itself throws.
                    this.Comment = section.GetValue(StringDecoder.DecodingProvider.Decode(1792136708 ^ 1792139652));
                } catch {
                    this.Comment = "";
                }
                try {
                    // Cleared first so that a missing key or a failed parse below leaves
                    // EmbeddedLicense null rather than the earlier document.
                    this.EmbeddedLicense = null;
                    if (section.GetValue(StringDecoder.DecodingProvider.Decode(unchecked(-368823053 - -46497788) ^ -322335505)) != null) {
                        string mystr = section.GetValue(StringDecoder.DecodingProvider.Decode(896732796 ^ 896743036));
                        // The value is read as three-digit decimal bytes, so "072101" becomes {
                        // 72, 101 }. Integer division drops a trailing partial group: seven
                        // characters give two bytes. A group above 255 or with non-digits throws,
                        // and EmbeddedLicense stays null.
                        byte[] myarr = new byte[mystr.Length / 3];
                        for (int i = 0; i < myarr.Length; i++) {
                            string tempstr = mystr.Substring(i * 3, 3);
                            myarr[i] = Convert.ToByte(tempstr);
                        }
                        MemoryStream m = new MemoryStream();
                        m.Write(myarr, 0, myarr.Length);
                        // Rewound so ExportBuilder reads the bytes from the start instead of from
                        // the end that Write left.
                        m.Position = 0;
                        this.EmbeddedLicense = new CodeGenerator.ExportBuilder(m);
                    }
                } catch { }
                try {
                    // Cleared before parsing, so a failure part-way keeps only the pairs added
                    // before it.
                    this.customValues.Clear();
                    // The value is split on '|' into alternating key and value items: "a|1|b|2"
                    // yields a→1 and b→2, and an odd last item is ignored. Each key and value then
                    // goes through two string replacements. A duplicate key makes Hashtable.Add
                    // throw, which ends the loop silently.
                    string[] array = section.GetValue(StringDecoder.DecodingProvider.Decode(-1268088387 ^ -1268077145)).Split(new char[] {'|'});
                    for (int i = 0; i < (array.Length / 2); i++)
                        this.customValues.Add(array[i * 2].Replace(StringDecoder.DecodingProvider.Decode(-697976480 ^ -697986412), StringDecoder.DecodingProvider.Decode(-693070532 << 1 ^ -1386151530)).Replace(StringDecoder.DecodingProvider.Decode(-693070532 << 1 ^ -1386150276), StringDecoder.DecodingProvider.Decode(~-1330216385 ^ 1330213492)), array[i * 2 + 1].Replace(StringDecoder.DecodingProvider.Decode(unchecked(1739740371 - -956609475) ^ -1598610590), StringDecoder.DecodingProvider.Decode(1378233004 ^ -615583364 ^ -1989611458)).Replace(StringDecoder.DecodingProvider.Decode(293522717 ^ 293527833), StringDecoder.DecodingProvider.Decode(-321549112 << 6 ^ 895696308)));
                } catch { }
            }

            /// <summary>
            /// Loads a compressed document held in memory into the settings and the six text
            /// fields, with no TripleDES decoding of those fields.
            /// </summary>
            public void LoadFromCompressedBytes(byte[] data) {
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(data, 0, data.Length);
                CodeGenerator codeGenerator = new CodeGenerator();
                // Write left the position at the end; passing true makes Decompress rewind to the
                // start before reading the gzip data.
                byte[] encdata = codeGenerator.Decompress(memoryStream, true);
                MemoryStream inStream = new MemoryStream(encdata.Length);
                inStream.Position = 0L;
                inStream.Write(encdata, 0, encdata.Length);
                // Rewound after writing so the builder reads the decompressed bytes from their
                // start.
                inStream.Position = 0L;
                CodeGenerator.ExportBuilder builder = new CodeGenerator.ExportBuilder(inStream);
                // The stream is closed once the builder has been constructed, so the builder is
                // used only from that point on.
                inStream.Close();
                this.LoadLicenseSettings(builder);
            }

            /// <summary>
            /// Reads a compressed licence file, then decrypts its text fields using the file name
            /// as key material; renaming the file changes the key, and DecodeField then fails or
            /// yields different text.
            /// </summary>
            public void LoadFromFile(string path) {
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                fileStream.Position = 0L;
                byte[] array = new byte[fileStream.Length];
                // A single Read call fills the buffer sized to the file length.
                fileStream.Read(array, 0, array.Length);
                fileStream.Close();
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(array, 0, array.Length);
                CodeGenerator codeGenerator = new CodeGenerator();
                byte[] encdata = codeGenerator.Decompress(memoryStream, true);
                MemoryStream inStream = new MemoryStream(encdata.Length);
                inStream.Position = 0L;
                inStream.Write(encdata, 0, encdata.Length);
                inStream.Position = 0L;
                CodeGenerator.ExportBuilder builder = new CodeGenerator.ExportBuilder(inStream);
                inStream.Close();
                this.LoadLicenseSettings(builder);
                // Empty fields are skipped. LicenseeEmail, Header and AuthorName are trimmed
                // before the check and the decode, so a value of only spaces is skipped too.
                // Notes, LicenseeName and LicenseText are checked and decoded as stored. A value
                // that is not valid Base64 or ciphertext throws out of this method.
                if (this.Notes.Length > 0)
                    this.Notes = this.DecodeField(path, this.Notes);
                if (this.LicenseeName.Length > 0)
                    this.LicenseeName = this.DecodeField(path, this.LicenseeName);
                if (this.LicenseeEmail.Trim().Length > 0)
                    this.LicenseeEmail = this.DecodeField(path, this.LicenseeEmail.Trim());
                if (this.Header.Trim().Length > 0)
                    this.Header = this.DecodeField(path, this.Header.Trim());
                if (this.AuthorName.Trim().Length > 0)
                    this.AuthorName = this.DecodeField(path, this.AuthorName.Trim());
                if (this.LicenseText.Length > 0)
                    this.LicenseText = this.DecodeField(path, this.LicenseText);
            }

            /// <summary>
            /// Runs the same steps as LoadFromCompressedBytes: decompress, build the document, load
            /// settings and text fields without decrypting them.
            /// </summary>
            public void LoadFromCompressedArray(byte[] data) {
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(data, 0, data.Length);
                CodeGenerator codeGenerator = new CodeGenerator();
                byte[] encdata = codeGenerator.Decompress(memoryStream, true);
                MemoryStream inStream = new MemoryStream(encdata.Length);
                inStream.Position = 0L;
                inStream.Write(encdata, 0, encdata.Length);
                inStream.Position = 0L;
                CodeGenerator.ExportBuilder builder = new CodeGenerator.ExportBuilder(inStream);
                inStream.Close();
                this.LoadLicenseSettings(builder);
            }

            /// <summary>
            /// With signed set, the document must hold a Base64 payload and a Base64 signature in
            /// one section. The signature is checked against options.Fingerprint, not this
            /// instance's own. On success the payload is loaded by calling this method again with
            /// signed false, so the payload must itself be a gzip-compressed document. Unsigned
            /// data goes straight to ReadSettings, so the six text fields are not read on either
            /// path.
            /// </summary>
            public void DecodeLicense(byte[] data, bool signed, CodeGenerator.GenerationOptions options) {
                if (signed) {
                    MemoryStream memoryStream = new MemoryStream();
                    memoryStream.Write(data, 0, data.Length);
                    CodeGenerator codeGenerator = new CodeGenerator();
                    byte[] encdata = codeGenerator.Decompress(memoryStream, true);
                    MemoryStream inStream = new MemoryStream(encdata.Length);
                    inStream.Position = 0L;
                    inStream.Write(encdata, 0, encdata.Length);
                    inStream.Position = 0L;
                    CodeGenerator.ExportBuilder builder = new CodeGenerator.ExportBuilder(inStream);
                    inStream.Close();
                    CodeGenerator.IniSection section = builder.GetSections().Find(StringDecoder.DecodingProvider.Decode(-1273723939 ^ -1273709579));
                    byte[] array = Convert.FromBase64String(section.GetValue(StringDecoder.DecodingProvider.Decode(-416702189 ^ -416704181)));
                    byte[] array2 = Convert.FromBase64String(section.GetValue(StringDecoder.DecodingProvider.Decode(-10193281 ^ -10203639)));
                    // The first decoded value is the signed payload and the second is its
                    // signature.
                    if (CodeGenerator.HardwareFingerprint.VerifySignature(options.Fingerprint.GetRsa(), array, array2))
                        this.DecodeLicense(array, false, options);
                    else {
                        // On a failed check the current RSA key is cleared and Fingerprint
                        // replaced with a new instance, while all other settings keep their
                        // earlier values.
                        if (this.Fingerprint != null && this.Fingerprint.GetRsa() != null)
                            this.Fingerprint.GetRsa().Clear();
                        this.Fingerprint = new CodeGenerator.HardwareFingerprint();
                    }
                    // Runs after the recursive call has set IsEncrypted to false, so a signed load
                    // always ends with it true, even when the check failed.
                    this.IsEncrypted = signed;
                } else {
                    MemoryStream memoryStream2 = new MemoryStream();
                    memoryStream2.Write(data, 0, data.Length);
                    CodeGenerator codeGenerator2 = new CodeGenerator();
                    byte[] encdata2 = codeGenerator2.Decompress(memoryStream2, true);
                    MemoryStream inStream2 = new MemoryStream(encdata2.Length);
                    inStream2.Position = 0L;
                    inStream2.Write(encdata2, 0, encdata2.Length);
                    inStream2.Position = 0L;
                    CodeGenerator.ExportBuilder builder2 = new CodeGenerator.ExportBuilder(inStream2);
                    inStream2.Close();
                    this.ReadSettings(builder2);
                    this.IsEncrypted = signed;
                }
            }

            /// <summary>
            /// Decompresses the bytes into a rewound MemoryStream and returns the builder over it,
            /// without applying any settings; the stream is left open.
            /// </summary>
            public CodeGenerator.ExportBuilder ParseDocument(byte[] data) {
                MemoryStream memoryStream = new MemoryStream();
                memoryStream.Write(data, 0, data.Length);
                CodeGenerator codeGenerator = new CodeGenerator();
                byte[] encdata = codeGenerator.Decompress(memoryStream, true);
                MemoryStream inStream = new MemoryStream(encdata.Length);
                inStream.Position = 0L;
                inStream.Write(encdata, 0, encdata.Length);
                inStream.Position = 0L;
                return new CodeGenerator.ExportBuilder(inStream);
            }

            /// <summary>
            /// Any exception from opening or reading the file or from DecodeLicense is swallowed
            /// here. The caller gets no signal beyond the replaced Fingerprint, and fields set
            /// before the failure keep their new values.
            /// </summary>
            public void LoadFileWithFallback(string path, bool signed, CodeGenerator.GenerationOptions options) {
                try {
                    FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                    fileStream.Position = 0L;
                    byte[] array = new byte[fileStream.Length];
                    fileStream.Read(array, 0, array.Length);
                    fileStream.Close();
                    this.DecodeLicense(array, signed, options);
                } catch {
                    // The same reset as a failed signature check: clear the old RSA key, then
                    // install a new HardwareFingerprint.
                    if (this.Fingerprint != null && this.Fingerprint.GetRsa() != null)
                        this.Fingerprint.GetRsa().Clear();
                    this.Fingerprint = new CodeGenerator.HardwareFingerprint();
                }
            }

            /// <summary>
            /// Same as LoadFileWithFallback for data already in memory: any failure ends in a fresh
            /// Fingerprint instead of an exception.
            /// </summary>
            public void LoadBytesWithFallback(byte[] data, bool signed, CodeGenerator.GenerationOptions options) {
                try {
                    this.DecodeLicense(data, signed, options);
                } catch {
                    if (this.Fingerprint != null && this.Fingerprint.GetRsa() != null)
                        this.Fingerprint.GetRsa().Clear();
                    this.Fingerprint = new CodeGenerator.HardwareFingerprint();
                }
            }

            /// <summary>
            /// Reads the whole file and hands it to ParseDocument; the file must hold
            /// gzip-compressed data.
            /// </summary>
            public CodeGenerator.ExportBuilder ReadDocumentFile(string path) {
                FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                fileStream.Position = 0L;
                byte[] array = new byte[fileStream.Length];
                fileStream.Read(array, 0, array.Length);
                fileStream.Close();
                return this.ParseDocument(array);
            }

            /// <summary>
            /// Reads uncompressed settings from path, then decodes the same text fields as
            /// LoadFromFile.
            /// </summary>
            public void LoadFromTextFile(string path) {
                // The builder reads the path directly, with no decompression step, and the
                // settings must be loaded before the fields below can be decoded.
                this.LoadLicenseSettings(new CodeGenerator.ExportBuilder(path));
                if (this.Notes.Length > 0)
                    this.Notes = this.DecodeField(path, this.Notes);
                if (this.LicenseeName.Length > 0)
                    this.LicenseeName = this.DecodeField(path, this.LicenseeName);
                if (this.LicenseeEmail.Trim().Length > 0)
                    this.LicenseeEmail = this.DecodeField(path, this.LicenseeEmail.Trim());
                if (this.Header.Trim().Length > 0)
                    this.Header = this.DecodeField(path, this.Header.Trim());
                if (this.AuthorName.Trim().Length > 0)
                    this.AuthorName = this.DecodeField(path, this.AuthorName.Trim());
                if (this.LicenseText.Length > 0)
                    this.LicenseText = this.DecodeField(path, this.LicenseText);
            }
        }

        internal sealed partial class GenerationOptions
        {
            public bool IsModified { get; set; }
            public bool IsValid { get; set; }
            public bool RequiresActivation { get; set; }
            public bool AllowOffline { get; set; }
            public bool AllowTrial { get; set; }
            public bool AutoSave { get; set; }
            public bool AutoRecover { get; set; }
            public bool IsFloating { get; set; }
            public bool ShowPreview { get; set; }
            public bool HasIcon { get; set; }
            /// <summary>
            /// Set only by DecodeLicense: true after a signed load, false after an unsigned one.
            /// </summary>
            public bool IsEncrypted { get; set; }
            public DateTime ActivationDate { get; set; }
            public int SchemaVersion { get; set; }
            public int IndentWidth { get; set; }
            public int GracePeriodDays { get; set; }
            public string Comment { get; set; }
            public LicenseEnums.IStyleProvider DefaultStyle { get; set; }
            public CodeGenerator.ExportBuilder EmbeddedLicense { get; set; }
            /// <summary>
            /// Replaced with a new instance whenever signature verification or a fallback load
            /// fails.
            /// </summary>
            public CodeGenerator.HardwareFingerprint Fingerprint { get; set; } = new CodeGenerator.HardwareFingerprint();
            public string Notes { get; set; } = "";
            public string LicenseeName { get; set; } = "";
            public string LicenseeEmail { get; set; } = "";
            public string Header { get; set; } = "";
            public string AuthorName { get; set; } = "";
            public string LicenseText { get; set; } = "";

            /// <summary>
            /// Filled by ReadSettings from either the section or a HardwareFingerprint, depending
            /// on ShowPreview.
            /// </summary>
            internal byte[] keyBytes;
            /// <summary>
            /// Holds the key/value pairs parsed from the pipe-separated value; Hashtable rejects
            /// duplicate keys.
            /// </summary>
            internal Hashtable customValues = new Hashtable();

            /// <summary>
            /// Reads the settings, then the text fields from the same section. A missing key gives
            /// an empty field.
            /// </summary>
            private void LoadLicenseSettings(CodeGenerator.ExportBuilder builder) {
                // ReadSettings runs first; the text fields are then read by literal key names from
                // the same section.
                this.ReadSettings(builder);
                CodeGenerator.IniSection section = builder.GetSections().Find(StringDecoder.DecodingProvider.Decode(183762857 ^ 183748613));
                this.Notes = section.GetValue("Notes") ?? "";
                this.LicenseeName = section.GetValue("LicenseeName") ?? "";
                this.LicenseeEmail = section.GetValue("LicenseeEmail") ?? "";
                this.Header = section.GetValue("Header") ?? "";
                this.AuthorName = section.GetValue("AuthorName") ?? "";
                this.LicenseText = section.GetValue("LicenseText") ?? "";
            }

            /// <summary>
            /// A licence file keeps its text fields as Base64 of TripleDES (ECB) whose key is the
            /// digest of the file's name.
            /// </summary>
            private string DecodeField(string path, string value) {
                // Invalid Base64 throws FormatException here, and neither file loader catches it.
                byte[] data = Convert.FromBase64String(value);
                using (TripleDES des = TripleDES.Create()) {
                    // Only the file name, without its directory, is hashed as UTF-16, so moving
                    // the file keeps the key but renaming it does not. TripleDES accepts only 16-
                    // or 24-byte keys, so the hash must have one of those lengths.
                    des.Key = StringDecoder.DecodingProvider.ComputeHash(Encoding.Unicode.GetBytes(Path.GetFileName(path)));
                    des.Mode = CipherMode.ECB;
                    // PKCS7 padding is removed by TransformFinalBlock; wrong key material usually
                    // surfaces as a CryptographicException over bad padding.
                    des.Padding = PaddingMode.PKCS7;
                    using (ICryptoTransform decryptor = des.CreateDecryptor())
                        return Encoding.Unicode.GetString(decryptor.TransformFinalBlock(data, 0, data.Length));
                }
            }
        }

        internal static class LicenseEnums
        {
            /// <summary>
            /// Trial_Days, the only member, has value 0 and is the fallback in ReadSettings.
            /// </summary>
            public enum IStyleProvider
            {
                Trial_Days
            }
        }

        /// <summary>
        /// Returns the gzip-decompressed bytes of the stream; with fromStart set, it is read from
        /// its beginning.
        /// </summary>
        public byte[] Decompress(Stream stream, bool fromStart) {
            if (fromStart)
                stream.Position = 0L;
            // leaveOpen is true, so disposing the gzip reader leaves the caller's stream open.
            using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress, true))
            using (MemoryStream output = new MemoryStream()) {
                gzip.CopyTo(output);
                return output.ToArray();
            }
        }

        private enum ModuleInfo {
            StorageDeviceProperty = 0
        }

        private enum StorageQueryType {
            PropertyStandardQuery = 0
        }

        private enum SessionKey {
        }

        /// <summary>
        /// A plain struct has sequential layout, so field order and types fix the native layout
        /// when marshalled; reordering fields changes the offsets.
        /// </summary>
        private struct NativeRecord {
            public uint Attributes;

            public uint SizeLow;

            /// <summary>
            /// With the default Ansi character set for structs, each char field marshals as one
            /// byte.
            /// </summary>
            public char Separator;

            public char Terminator;

            public byte Major;

            public byte Minor;

            public uint Timestamp;

            public uint Checksum;

            public uint Offset;

            public uint SerialNumberOffset;

            /// <summary>
            /// SessionKey has no members but keeps the default int base type, so this field takes
            /// four bytes.
            /// </summary>
            public CodeGenerator.SessionKey Session;

            public uint Counter;

            public IntPtr Handle;
        }

        /// <summary>
        /// Both enums declare only the value 0, followed by a pointer-sized field whose size
        /// depends on the process bitness.
        /// </summary>
        private struct NativeEntry {
            public CodeGenerator.ModuleInfo PropertyId;

            public CodeGenerator.StorageQueryType QueryType;

            public IntPtr Cookie;
        }

        internal struct FixedText16 {
            /// <summary>
            /// Marshalled as an inline buffer of 16 characters that includes the terminator, so
            /// longer text is truncated to 15 characters.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Text;
        }

        /// <summary>
        /// Each instance embeds two 16-character buffers inline, so one instance adds 32 character
        /// bytes to any struct that contains it.
        /// </summary>
        internal struct NativeBuffer {
            public IntPtr Pointer;

            public CodeGenerator.FixedText16 Header;

            public CodeGenerator.FixedText16 Footer;

            public int Size;
        }

        internal struct FileSearchResult {
            public IntPtr Handle;

            public int AccessFlags;

            /// <summary>
            /// Inline buffers of 260 and 132 characters, with the terminator counted in each.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string FileName;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 132)]
            public string AlternateName;

            public uint Reserved;

            /// <summary>
            /// ByValArray needs an array of at least 8 elements when marshalled to native memory; a
            /// shorter array makes marshalling throw.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Padding;

            public int Priority;

            public uint ByteSize;

            public uint Limit;

            public IntPtr Extra;

            public CodeGenerator.NativeBuffer Primary;

            public CodeGenerator.NativeBuffer Secondary;

            public CodeGenerator.NativeBuffer Tertiary;

            /// <summary>
            /// A bool field marshals by default as a four-byte Win32 BOOL, not one byte.
            /// </summary>
            public bool IsOpen;

            public CodeGenerator.NativeBuffer Backup;

            public CodeGenerator.NativeBuffer Fallback;

            public int Width;

            public int Height;
        }
    }
}
