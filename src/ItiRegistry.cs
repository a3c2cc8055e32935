/*
 * Stores user preferences in the current user's registry key and loads them back. Both methods use
 * reflection over every public instance field of ItiRegistry, so each such field becomes one
 * registry value named after the field. Adding a public field persists it with no further code.
 * Renaming a field leaves its old value unread. The shared settings live in AutoValue. Lists are
 * stored as multi-strings, colors as ARGB integers, SizeF as an invariant "width,height" string,
 * and all other fields as invariant strings converted back with Convert.ChangeType.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using Microsoft.Win32;

namespace Itipro8
{
    /// <summary>
    /// ユーザー設定（レジストリに保存する）
    /// </summary>
    public class ItiRegistry
    {
        /// <summary>
        /// Shared instance read by the rest of the program; Load replaces it, so callers should not
        /// keep a reference across a Load.
        /// </summary>
        public static ItiRegistry AutoValue = new ItiRegistry();

        /// <summary>
        /// Subkey under HKEY_CURRENT_USER that holds one value per public field.
        /// </summary>
        private const string KeyName = @"Software\Itipro8";

        public bool ShowStartUpDialog = true;
        public List<string> RecentFileList = new List<string>();
        public bool InputTextStatus = false;
        /// <summary>
        /// Persisted as the string "100,30" for this default, parsed back with the invariant
        /// culture.
        /// </summary>
        public SizeF LastObjectSize = new SizeF(100, 30);
        public bool CreateObjTopOrder = false;
        public string PreviousImageObjectPath = "";
        public int PDFFileDPI = 200;
        /// <summary>
        /// TWAIN代替のスキャナが読む画像フォルダ
        /// </summary>
        public string TwainSourceFolder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "twain");

        //図形の既定値
        public int ItiShapeNType = (int)ItiKindShape.rectangle;
        public int ItiShapeNumOfBorn = 5;
        public int ItiShapeRoundedSize = 10;
        public int ItiShapeAngle = 0;
        public bool ItiShapeIsEdged = true;
        public Color ItiShapePenColor = Color.Black;
        public float ItiShapeFPenWidth = 1;
        public bool ItiShapeIsDashLine = false;
        public float ItiShapeFDash1 = 4;
        public float ItiShapeFDash2 = 2;
        public bool ItiShapeIsFilled = false;
        public Color ItiShapeBrushColor = Color.LightGray;
        public int ItiShapeNFillPattern = 0;
        public int ItiShapeLineStyleBegin = 0;
        public int ItiShapeLineStyleEnd = 0;
        public float ItiShapeSizeBeginPt = 8;
        public float ItiShapeSizeEndPt = 8;

        /// <summary>
        /// レジストリから読み込む。値のない項目は既定値のまま。
        /// </summary>
        public static void Load()
        {
            // Starts from a fresh instance so any field without a stored value, or one that fails
            // to parse, keeps its initializer default.
            AutoValue = new ItiRegistry();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(KeyName))
            {
                // No key yet, for example on first run: every setting stays at its default.
                if (key == null)
                    return;
                // Only instance fields are listed, so the static AutoValue itself is never read or
                // written.
                foreach (FieldInfo f in typeof(ItiRegistry).GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object v = key.GetValue(f.Name);
                    if (v == null)
                        continue;
                    // A bad value is logged and skipped, so one broken entry does not stop the
                    // other fields from loading.
                    try
                    {
                        // Expects a multi-string value, the form Save writes.
                        if (f.FieldType == typeof(List<string>))
                            f.SetValue(AutoValue, new List<string>((string[])v));
                        else if (f.FieldType == typeof(Color))
                            f.SetValue(AutoValue, Color.FromArgb(Convert.ToInt32(v)));
                        else if (f.FieldType == typeof(SizeF))
                        {
                            // Splits the "width,height" text written by Save, for example "100,30"
                            // gives 100 and 30.
                            string[] wh = v.ToString().Split(',');
                            f.SetValue(AutoValue, new SizeF(Convert.ToSingle(wh[0], CultureInfo.InvariantCulture), Convert.ToSingle(wh[1], CultureInfo.InvariantCulture)));
                        }
                        else
                            f.SetValue(AutoValue, Convert.ChangeType(v.ToString(), f.FieldType, CultureInfo.InvariantCulture));
                    }
                    catch (Exception ex)
                    {
                        ItiApp.WriteEVNETECLogFile(f.Name + ": " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// レジストリに保存する
        /// </summary>
        public static void Save()
        {
            // CreateSubKey opens the key, or creates it if it is missing, so the first Save also
            // creates the key.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(KeyName))
            {
                foreach (FieldInfo f in typeof(ItiRegistry).GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    object v = f.GetValue(AutoValue);
                    if (v is List<string>)
                        key.SetValue(f.Name, ((List<string>)v).ToArray(), RegistryValueKind.MultiString);
                    else if (v is Color)
                        key.SetValue(f.Name, ((Color)v).ToArgb());
                    else if (v is SizeF)
                        key.SetValue(f.Name, Convert.ToString(((SizeF)v).Width, CultureInfo.InvariantCulture) + "," + Convert.ToString(((SizeF)v).Height, CultureInfo.InvariantCulture));
                    else
                        key.SetValue(f.Name, Convert.ToString(v, CultureInfo.InvariantCulture));
                }
            }
        }
    }
}
