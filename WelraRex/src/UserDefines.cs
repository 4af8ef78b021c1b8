/*
 * Shared helpers for a WPF desktop program. LOG appends time-stamped lines to per-day text files
 * under Appenv.HomeDir, and can also record an error in the TB_LOG table through DBConnection.
 * Common covers several jobs: converting between compact digit dates, display dates and Unix
 * seconds; checking input; encrypting strings with a password; hashing passwords with PBKDF2;
 * finding serial ports through WMI; and building DataGrid columns from header lists that begin
 * with marker characters. StageCommon keeps stage settings in static fields shared by the whole
 * process, and the converter turns a bool into a Visibility. ConvertToUnixTimestamp depends on
 * GetStrToDateView, and ResetHeaders calls ResetHeaderWidth only after the grid columns exist.
 */
using MySqlConnector;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace WelraRex
{
    public class LOG
    {
        /// <summary>
        /// When this is true, the three file writers below return without touching the disk. When
        /// false, each call opens, appends to and closes its file.
        /// </summary>
        private static bool _pDEBUG = false;

        public static void Write(String message)
        {
            if (!_pDEBUG)
            {
                // Taken once, so the file name and the time stamp agree even when a call runs
                // across midnight.
                DateTime _log_date = DateTime.Now;
                FileStream fileStream = null;
                StreamWriter streamWriter = null;

                // Any failure to open or write, such as a missing log folder or a file held by
                // another writer, is swallowed: the message is lost and the caller never sees an
                // error.
                try
                {
                    // One file per day, named from the date plus [FAIS].log inside the log folder
                    // under Appenv.HomeDir. Append creates the file when it is absent, but nothing
                    // here creates the folder.
                    fileStream = new FileStream(
                        string.Format(@"{0}\log\{1}[FAIS].log", Appenv.HomeDir, _log_date.ToString("yyyy-MM-dd")),
                        FileMode.Append,
                        FileAccess.Write
                        );

                    streamWriter = new StreamWriter(fileStream);
                    // The format indexes put the time first, giving lines like "[hh:mm:ss] text".
                    streamWriter.WriteLine(string.Format("[{1}] {0}", message, _log_date.ToString("HH:mm:ss")));
                }
                catch (Exception)
                {

                }
                finally
                {
                    // Closing the writer also closes its stream, so the second Close does nothing
                    // then; it still closes the stream when the writer was never built.
                    if (streamWriter != null) streamWriter.Close();
                    if (fileStream != null) fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Same as Write, but appends to the day's [Packet].log file, which the hex-dump overload
        /// also writes to.
        /// </summary>
        public static void PacketWrite(String message)
        {
            if (!_pDEBUG)
            {
                DateTime _log_date = DateTime.Now;
                FileStream fileStream = null;
                StreamWriter streamWriter = null;

                try
                {
                    fileStream = new FileStream(
                        string.Format(@"{0}\log\{1}[Packet].log", Appenv.HomeDir, _log_date.ToString("yyyy-MM-dd")),
                        FileMode.Append,
                        FileAccess.Write
                        );

                    streamWriter = new StreamWriter(fileStream);
                    streamWriter.WriteLine(string.Format("[{1}] {0}", message, _log_date.ToString("HH:mm:ss")));
                }
                catch (Exception)
                {

                }
                finally
                {
                    if (streamWriter != null) streamWriter.Close();
                    if (fileStream != null) fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Appends message followed by a hex dump of the first bytesize bytes. bytesize must not
        /// exceed bytemessage.Length.
        /// </summary>
        public static void PacketWrite(string message, byte[] bytemessage, int bytesize)
        {
            string _msg = "";

            // This runs outside the try block, so an out-of-range bytesize throws to the caller,
            // and the dump is built even while logging is switched off.
            for (int i = 0; i < bytesize; i++)
            {
                // Each byte becomes two upper-case hex digits and a space; bytes 0x0A and 0xFF
                // give "0A FF ".
                _msg += string.Format("{0,2:X2} ", bytemessage[i]);
            }

            if (!_pDEBUG)
            {
                DateTime _log_date = DateTime.Now;
                FileStream fileStream = null;
                StreamWriter streamWriter = null;

                try
                {
                    fileStream = new FileStream(
                        string.Format(@"{0}\log\{1}[Packet].log", Appenv.HomeDir, _log_date.ToString("yyyy-MM-dd")),
                        FileMode.Append,
                        FileAccess.Write
                        );

                    streamWriter = new StreamWriter(fileStream);
                    // The dump follows the message directly with no separator, so any spacing must
                    // end the message itself.
                    streamWriter.WriteLine(string.Format("[{1}] {0}{2}", message, _log_date.ToString("HH:mm:ss"), _msg));
                }
                catch (Exception)
                {

                }
                finally
                {
                    if (streamWriter != null) streamWriter.Close();
                    if (fileStream != null) fileStream.Close();
                }
            }
        }

        /// <summary>
        /// Unlike the file writers, this ignores _pDEBUG. It always inserts a row tagged with
        /// Appenv._device_id, then shows a modal error box, so the calling thread waits until the
        /// user presses OK.
        /// </summary>
        public static void WriteLogData(string _code, String _msg)
        {
            // Stored text is the code in brackets, then the message; code E01 with message timeout
            // gives "[E01] timeout".
            string _behavior = string.Format("[{0}] {1}", _code, _msg);

            MySqlCommand _command = new MySqlCommand()
            {   
                CommandText = "INSERT INTO TB_LOG (DEVICE_ID, BEHAVIOR) VALUES(@DEVICE_ID, @BEHAVIOR);"
            };

            _command.Parameters.AddWithValue("DEVICE_ID", Appenv._device_id);
            _command.Parameters.AddWithValue("BEHAVIOR", _behavior);
            WelraRex.DBConnection.ExecuteNonQuery(_command);

            MessageBox.Show(_behavior, "ERROR", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }
    
    public class Common
    {
        /// <summary>
        /// Reformats by character position: 14 characters become yyyy-MM-dd HH:mm:ss, and 17
        /// characters add .fff milliseconds. Any other length returns the literal "Convert Error"
        /// instead of throwing. Characters are not checked to be digits, and a null argument
        /// throws.
        /// </summary>
        public static string GetStrToDateView(string pStrDate)
        {
            string pRetVal = pStrDate, ResultDate = "";

            if (pRetVal.Length == 14)
            {
                ResultDate = pStrDate.Substring(0, 4) + "-" + pStrDate.Substring(4, 2) + "-" + pStrDate.Substring(6, 2) +
                    " " + pStrDate.Substring(8, 2) + ":" + pStrDate.Substring(10, 2) + ":" + pStrDate.Substring(12, 2);
            }
            else if (pRetVal.Length == 17)
            {
                ResultDate = pStrDate.Substring(0, 4) + "-" + pStrDate.Substring(4, 2) + "-" + pStrDate.Substring(6, 2) +
                    " " + pStrDate.Substring(8, 2) + ":" + pStrDate.Substring(10, 2) + ":" + pStrDate.Substring(12, 2) +
                    "." + pStrDate.Substring(14, 3);
            }
            else
            {
                ResultDate = "Convert Error";
            }

            return ResultDate;
        }

        /// <summary>
        /// Reverses GetStrToDateView by deleting dashes, colons and spaces. The dot before
        /// milliseconds is kept, so a 17-character view comes back as 18 characters.
        /// </summary>
        public static string GetDateViewToStr(string pStrDate)
        {
            return pStrDate.Replace("-", "").Replace(":", "").Replace(" ", "");
        }

        /// <summary>
        /// Counts timestamp seconds from the Unix epoch moved to 09:00, so the result is the UTC
        /// instant shifted forward nine hours, written as yyyyMMddHHmmss. For example, 3600 gives
        /// the origin day at 10:00:00.
        /// </summary>
        public static string ConvertFromUnixTimestamp(int timestamp)
        {
            try
            {
                DateTime origin = new DateTime(1970, 1, 1, 9, 0, 0, 0);
                DateTime convertDate = origin.AddSeconds(timestamp);

                return convertDate.ToString("yyyyMMddHHmmss");
            }
            catch (Exception e)
            {
                LOG.Write("ConvertToUnixTimestamp() 오류: " + e.GetType().ToString());
            }

            return "";
        }

        /// <summary>
        /// Reverse of ConvertFromUnixTimestamp. The digit string is reformatted by
        /// GetStrToDateView, parsed with the current culture and measured from the same 09:00
        /// origin, so the two methods round-trip. A string for 10:00:00 on the origin day gives
        /// 3600. Milliseconds from a 17-character input are dropped by the uint cast.
        /// </summary>
        public static uint ConvertToUnixTimestamp(string DataTime)
        {
            DateTime origin = new DateTime(1970, 1, 1, 9, 0, 0, 0);

            try
            {
                DateTime parsed = DateTime.Parse(GetStrToDateView(DataTime));
                TimeSpan diff = parsed - origin;
                return (uint)diff.TotalSeconds;
            }
            catch (Exception e)
            {
                // A wrong-length input reaches Parse as "Convert Error" and lands here as a
                // FormatException. The caller then gets 0, which is also the value for the origin
                // itself.
                LOG.Write("ConvertToUnixTimestamp() 오류: " + e.GetType().ToString());
            }

            return (uint)0;
        }

        /// <summary>
        /// Returns true only when the string is non-empty and every character is a digit; the loop
        /// stops at the first non-digit. An empty string returns false. Null throws inside the try,
        /// is logged, and also returns false.
        /// </summary>
        public static bool CheckDigit(string strData)
        {
            bool pResult = false;

            try
            {
                for (int i = 0; i < strData.Length; i++)
                {
                    // Char.IsDigit accepts any Unicode decimal digit, not only ASCII 0 to 9.
                    if (Char.IsDigit(strData[i]))
                    {
                        pResult = true;
                    }
                    else
                    {
                        pResult = false;
                        break;
                    }
                }
                return pResult;
            }
            catch (Exception e)
            {
                LOG.Write("CheckDigit(string strData) 오류: " + e.GetType().ToString());
            }

            return false;
        }

        /// <summary>
        /// Unlike CheckDigit, an empty string returns true here. A string exactly equal to one of
        /// the current culture's number symbols (separators, currency, percent or per-mille sign,
        /// plus, minus, infinity) is also accepted, so a lone "." or "-" passes in a culture that
        /// uses them. A mix such as "1.5" fails, because the loop then demands digits only.
        /// </summary>
        public static bool AreAllValidNumericChars(string str)
        {
            bool ret = true;

            if (str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyDecimalSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencyGroupSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.CurrencySymbol
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeSign
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.NegativeInfinitySymbol
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.NumberGroupSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentDecimalSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentGroupSeparator
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PercentSymbol
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PerMilleSymbol
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PositiveInfinitySymbol
                || str == System.Globalization.NumberFormatInfo.CurrentInfo.PositiveSign
               )
                return ret;

            int l = str.Length;

            for (int i = 0; i < l; i++)
            {
                char c = str[i];
                // Scanning continues after a failure, but once ret is false it stays false.
                ret = ret && char.IsDigit(c);
            }
            return ret;
        }

        /// <summary>
        /// Backslash, ?, &lt;, &gt; and the double quote are deleted, while /, :, * and | become
        /// underscores; "a/b:c?" becomes "a_b_c".
        /// </summary>
        public static string MakeValidFileName(string fileName)
        {
            //Trim the characters out that the operating system wont allow in folders and files
            return fileName.Replace("\\", string.Empty).Replace("/", "_").Replace(":", "_").Replace("*", "_").Replace("?", string.Empty).Replace("<", string.Empty).Replace(">", string.Empty).Replace("|", "_").Replace("\"", string.Empty);
        }

        /// <summary>
        /// Rescales x linearly in integer arithmetic. map(5, 0, 10, 0, 100) is 5*100/10+0 = 50.
        /// map(1, 0, 3, 0, 10) is 10/3 = 3, because division truncates. A value of x outside the
        /// input range is extrapolated, and equal in_min and in_max throw DivideByZeroException.
        /// </summary>
        public static long map(long x, long in_min, long in_max, long out_min, long out_max)
        {
            return (x - in_min) * (out_max - out_min) / (in_max - in_min) + out_min;
        }

        /// <summary>
        /// Parses dotted text with an optional :port on the last part into five ints: four parts,
        /// then the port, which is 0 when absent. A last part "4:80" yields part 4 and port 80.
        /// Null is returned for any parse failure, a part count other than four, a part outside
        /// 0..255, or a port above 65535.
        /// </summary>
        public static int[] IPCheck(string _ip)
        {
            string[] arrIP = new string[4];
            int _port_number = 0;
            int[] totIP = new int[5];

            try
            {
                arrIP = _ip.Trim().Split('.');

                if (arrIP.Length == 4)
                {
                    // Only the fourth part is searched for a colon, so a colon anywhere else makes
                    // int.Parse throw and the catch returns null.
                    if (arrIP[3].Contains(":"))
                    {
                        _port_number = int.Parse(arrIP[3].Substring(arrIP[3].IndexOf(":") + 1));
                        arrIP[3] = arrIP[3].Substring(0, arrIP[3].IndexOf(":"));
                    }

                    for (int i = 0; i < 4; i++)
                    {
                        totIP[i] = int.Parse(arrIP[i]);
                    }

                    totIP[4] = _port_number;

                    // Index 4 holds the port and is checked only against the upper bound; indexes
                    // 0 to 3 must lie within 0..255.
                    for (int i = 0; i < 5; i++)
                    {
                        if (i == 4)
                        {
                            if (totIP[i] > 65535) return null;
                            continue;
                        }
                        if (totIP[i] < 0) return null;
                        if (totIP[i] > 255) return null;
                    }
                }
                else return null;
            }
            catch
            {
                return null;
            }

            return totIP;
        }

        /// <summary>
        /// Encrypts with the library's Rijndael defaults and returns Base64, or an empty string on
        /// any failure, including a null password. Block padding makes even an empty input produce
        /// non-empty text, so an empty result signals failure.
        /// </summary>
        public static string EncryptString(string _input, string _pw)
        {
            string _res = string.Empty;

            try
            {
                RijndaelManaged RijndaelCipher = new RijndaelManaged();
                // Text is encoded as UTF-16, matching Encoding.Unicode in DecryptString.
                byte[] plainText = Encoding.Unicode.GetBytes(_input);
                // The salt is the password length written in ASCII decimal, so any 7-character
                // password gets the single byte of "7". DecryptString derives it the same way.
                byte[] salt = Encoding.ASCII.GetBytes(_pw.Length.ToString());
                PasswordDeriveBytes secretKey = new PasswordDeriveBytes(_pw, salt);
                // Key and IV come from one PasswordDeriveBytes in this order: 32 bytes, then the
                // next 16. Changing the order or the sizes here without the same change in
                // DecryptString makes existing ciphertext unreadable.
                ICryptoTransform encryptor = RijndaelCipher.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                MemoryStream memoryStream = new MemoryStream();
                CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

                cryptoStream.Write(plainText, 0, plainText.Length);
                cryptoStream.FlushFinalBlock();

                byte[] cipherBytes = memoryStream.ToArray();
                memoryStream.Close();
                cryptoStream.Close();

                _res = Convert.ToBase64String(cipherBytes);
            }
            catch
            {
                _res = string.Empty;
            }

            return _res;
        }

        /// <summary>
        /// Reverses EncryptString with the same password-derived key and IV. Bad Base64, a padding
        /// failure or a null input all give an empty string.
        /// </summary>
        public static string DecryptString(string _input, string _pw)
        {
            string _res = string.Empty;

            try
            {
                RijndaelManaged RijndaelCipher = new RijndaelManaged();
                byte[] encryptedData = Convert.FromBase64String(_input);
                byte[] salt = Encoding.ASCII.GetBytes(_pw.Length.ToString());
                PasswordDeriveBytes secretKey = new PasswordDeriveBytes(_pw, salt);
                ICryptoTransform decryptor = RijndaelCipher.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));
                MemoryStream memoryStream = new MemoryStream(encryptedData);
                CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                // Plaintext is never longer than its padded ciphertext, so a buffer of the
                // ciphertext's length is enough. ReadAtLeast reads up to that size or the end of
                // the stream and returns the real count, which bounds the decoding below.
                byte[] plainText = new byte[encryptedData.Length];
                int decryptedCount = cryptoStream.ReadAtLeast(plainText, plainText.Length, false);

                memoryStream.Close();
                cryptoStream.Close();

                _res = Encoding.Unicode.GetString(plainText, 0, decryptedCount);
            }
            catch
            {
                _res = string.Empty;
            }

            return _res;
        }

        // A user's password as TB_USER.PW keeps it: PBKDF2 (SHA-256) of the password with a salt of its own, "PBKDF2$salt$hash" in Base64.
        private const int PasswordIterations = 100000;

        /// <summary>
        /// Each call draws a fresh 16-byte random salt, so hashing the same password twice gives
        /// different strings; VerifyPassword reads the salt back from the stored text. Both methods
        /// use PasswordIterations, so changing it makes every stored hash fail to verify.
        /// </summary>
        public static string HashPassword(string _pw)
        {
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(_pw, salt, PasswordIterations, HashAlgorithmName.SHA256, 32);
            return string.Format("PBKDF2${0}${1}", Convert.ToBase64String(salt), Convert.ToBase64String(hash));
        }

        /// <summary>
        /// Base64 never contains '$', so splitting on it cannot cut the salt or the hash. A
        /// three-part PBKDF2 value is checked by deriving again with its own salt, the same
        /// iterations and SHA-256, at the stored hash's length. Malformed Base64 in either part
        /// throws FormatException to the caller.
        /// </summary>
        public static bool VerifyPassword(string _pw, string _stored)
        {
            string[] part = _stored.Split('$');
            if (part.Length != 3 || part[0] != "PBKDF2")
                return _pw == _stored; // a row saved before the passwords were hashed

            byte[] hash = Convert.FromBase64String(part[2]);
            // FixedTimeEquals compares whole arrays in time that does not depend on where they
            // first differ.
            return CryptographicOperations.FixedTimeEquals(hash, Rfc2898DeriveBytes.Pbkdf2(_pw, Convert.FromBase64String(part[1]), PasswordIterations, HashAlgorithmName.SHA256, hash.Length));
        }

        /// <summary>
        /// One serial port row from WMI: name holds DeviceID, description holds Caption, and vid
        /// and pid hold the four hex digits taken from the plug-and-play id. pid stays null when no
        /// PID_ pattern is found.
        /// </summary>
        struct ComPort
        {
            public string name, vid, pid, description;
        }

        /// <summary>
        /// Runs a WMI query for Win32_SerialPort on every call, so the list reflects the ports
        /// present at that moment.
        /// </summary>
        private static List<ComPort> GetConnectedSerialDevices()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM WIN32_SerialPort"))
            {
                string vidPattern = "VID_([0-9A-F]{4})";
                string pidPattern = "PID_([0-9A-F]{4})";
                return searcher.Get().Cast<ManagementBaseObject>().ToList().Select(p =>
                {
                    ComPort com;
                    com = new ComPort();
                    com.name = p.GetPropertyValue("DeviceID").ToString();
                    // vid first holds the whole PNPDeviceID so that both patterns can match
                    // against it. It is replaced by the captured digits only when VID_ is found;
                    // otherwise it keeps the full id.
                    com.vid = p.GetPropertyValue("PNPDeviceID").ToString();
                    com.description = p.GetPropertyValue("Caption").ToString();

                    Match mVID = Regex.Match(com.vid, vidPattern, RegexOptions.IgnoreCase);
                    Match mPID = Regex.Match(com.vid, pidPattern, RegexOptions.IgnoreCase);
                    if (mVID.Success)
                        com.vid = mVID.Groups[1].Value;
                    if (mPID.Success)
                        com.pid = mPID.Groups[1].Value;

                    return com;
                }
                ).ToList();
            }
        }

        /// <summary>
        /// Returns the name of the last listed port whose vid and pid equal the arguments by
        /// ordinal, case-sensitive comparison. The regex ignores case but keeps the captured text
        /// as WMI reports it, so callers must use that case. With no match, FindLast returns a
        /// default ComPort and the result is null.
        /// </summary>
        public static string FindSerialName(string VID, string PID)
        {
            return GetConnectedSerialDevices().FindLast(c => c.vid.Equals(VID) && c.pid.Equals(PID)).name;
        }

        public static System.Data.DataTable ResetHeaders(DataGrid gv, string columnHeader, int[] columnWidths, string fieldName)
        {
            // ItemsSource must be cleared first, because Items.Clear throws while the grid is
            // bound to a source.
            gv.ItemsSource = null;
            gv.Items.Clear();
            gv.Columns.Clear();

            string[] columnHeaders = columnHeader.Split(',');
            string[] fieldsName = fieldName.Split(',');

            gv.AutoGenerateColumns = false;
            gv.CanUserResizeColumns = true;

            System.Data.DataTable ds = new System.Data.DataTable();

            // When the counts differ, the grid stays empty and unbound, and an empty DataTable is
            // returned.
            if (columnHeaders.Length == columnWidths.Length && columnWidths.Length == fieldsName.Length)
            {
                {
                    System.Data.DataColumn dc;

                    for (int i = 0; i < columnHeaders.Length; i++)
                    {
                        // An empty header adds neither a grid column nor a table column.
                        if (columnHeaders[i].Length > 0)
                        {
                            columnHeaders[i] = columnHeaders[i].Trim();
                            fieldsName[i] = fieldsName[i].Trim();

                            dc = new System.Data.DataColumn();

                            if (columnHeaders[i].Substring(0, 1) == "@") //Checkbox
                            {
                                dc.DataType = System.Type.GetType("System.Boolean");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridCheckBoxColumn dcc = new DataGridCheckBoxColumn();
                                dcc.Header = columnHeaders[i];
                                // The binding path is the field name, which also becomes the
                                // DataColumn's name below, so cells bind to that column through
                                // the DataView.
                                dcc.Binding = new Binding(fieldsName[i]);
                                dcc.CanUserResize = true;
                                // Styles are looked up by key in the application resources, so
                                // these keys must be defined there.
                                dcc.ElementStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckBoxStyle"];

                                gv.Columns.Add(dcc);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "!") //Int
                            {
                                dc.DataType = System.Type.GetType("System.Int32");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCellStyle"];

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "#") //String
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStyle"];

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "&") //NonBorderString
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStyleIL3"];

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "(") //NonBorderString
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStyleIL5"];

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "*") //WarningString
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStyleBR3"];  ;

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == ")") //WarningString
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStyleBR5"];

                                gv.Columns.Add(dct);
                            }
                            else if (columnHeaders[i].Substring(0, 1) == "+") //PointingString
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                columnHeaders[i] = columnHeaders[i].Substring(1);
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCheckTextStylePART"];

                                gv.Columns.Add(dct);
                            }
                            else // String
                            {
                                dc.DataType = System.Type.GetType("System.String");
                                DataGridTextColumn dct = new DataGridTextColumn();
                                dct.Header = columnHeaders[i];
                                dct.Binding = new Binding(fieldsName[i]);
                                dct.CanUserResize = true;
                                dct.CellStyle = (System.Windows.Style)Application.Current.Resources["DataGridCellStyle"];


                                gv.Columns.Add(dct);
                            }

                            // The table column gets the field name as its name and the stripped
                            // header as its caption, with the type chosen by the marker.
                            dc.ColumnName = fieldsName[i];
                            dc.Caption = columnHeaders[i];

                            ds.Columns.Add(dc);
                            dc.Dispose();
                        }
                    }
                }
                // Binding to DefaultView makes rows later added to the returned table appear in
                // the grid. Widths are applied last because ResetHeaderWidth walks gv.Columns.
                gv.ItemsSource = ds.DefaultView;
                ResetHeaderWidth(gv, columnWidths);
            }

            return ds;
        }

        /// <summary>
        /// Applies widths by column position. 999 means automatic width, a positive value sets a
        /// fixed width, and 0 hides the column. Every non-zero value also makes the column visible
        /// again, and a negative value leaves the width unchanged. columnWidths needs at least as
        /// many entries as the grid has columns.
        /// </summary>
        public static void ResetHeaderWidth(DataGrid gv, int[] columnWidths)
        {
            for (int i = 0; i < gv.Columns.Count; i++)
            {
                if (columnWidths[i] == 999)
                {
                    gv.Columns[i].Width = DataGridLength.Auto;
                }
                else if (columnWidths[i] > 0)
                {
                    gv.Columns[i].Width = columnWidths[i];
                }
                else if (columnWidths[i] == 0)
                {
                    gv.Columns[i].Visibility = Visibility.Hidden;
                }

                if (columnWidths[i] != 0)
                    gv.Columns[i].Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Renames table columns by position to the given headers. An empty header keeps the old
        /// name, and columns beyond the header list are untouched. Nothing happens unless headers
        /// and widths have equal counts; the widths are not otherwise used.
        /// </summary>
        public static void ResetHeaders(System.Data.DataTable ds, string[] columnHeaders, int[] columnWidths)
        {
            if (columnHeaders.Length == columnWidths.Length)
            {
                for (int i = 0; i < ds.Columns.Count; i++)
                {
                    if (i < columnHeaders.Length && columnHeaders[i].Length > 0)
                    {
                        ds.Columns[i].ColumnName = columnHeaders[i];
                    }
                }
            }
        }
    }

    /// <summary>
    /// Stage settings held in static fields that any code in the process can read or change; the
    /// non-constant ones keep the values shown until assigned.
    /// </summary>
    public class StageCommon
    {
        public const double _margin = 18.5;
        public const double _max_protrusion = 5.00;

        public static string _port = string.Empty;
        public static int _controller_ver = 1000;
        public static int _maximum_slot = 4;
        public static double _rotator_ratio = 1;
        public static double _reference_home_x = 0, _reference_home_y = 0, _reference_home_z = 0;
        public static double _home_x = 0, _home_y = 0, _home_z = 0, _home_r = 0, _home_s = 0, _home_v = 0, _home_w = 0;
        public static double _interval_x = 0, _interval_y = 0;
        public static double _correction_x = 0, _correction_y = 0, _correction_z = 0;
        public static double _dir_correction_x = 0, _dir_correction_y = 0, _dir_correction_z = 0;
        public static double _start_height = 0;
    }

    /// <summary>
    /// Maps true to Visible and false to Collapsed, reversed when ConverterParameter is "Inverted".
    /// Collapsed also frees the element's layout space.
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BooleanToVisibilityConverterExt : System.Windows.Data.IValueConverter
    {
        enum Parameters
        {
            Normal, Inverted
        }

        //In your XAML:
        //  <Work.Visibility>
        //      <Binding Path="IsActive" Converter="{StaticResource BooleanToVisibilityConverterExt}" ConverterParameter="Inverted"> <!--"Normal" or no attribute set-->
        //  </Work.Visibility>

        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be a bool; null or any other type throws on this unboxing cast.
            var boolVal = (bool)value;
            // No parameter means Normal. Otherwise the string must name an enum member exactly,
            // since Enum.Parse is case-sensitive and throws on any other text.
            var visibility = parameter == null ? Parameters.Normal : (Parameters)Enum.Parse(typeof(Parameters), (string)parameter);

            if (visibility == Parameters.Inverted)
            {
                return (!boolVal) ? Visibility.Visible : Visibility.Collapsed;
            }
            return (boolVal) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            // Nothing is converted back, so the converter suits one-way bindings only.
            return null;
        }
    }
}
