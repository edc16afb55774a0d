using System;
using System.Xml;
using System.Drawing;
using System.IO;
using Ralnevan.Drawing.Base;
using System.Reflection;

namespace Ralnevan.Drawing.Imaging
{
    /// <summary>
    /// Represents special TELRIVIA image format [.ief].
    /// </summary>
    public class ImageEncapsulatedFormat
    {
        #region *** Locals:

        /// <summary>
        /// Marker for the fields that Write saves. Each marked field becomes an XML element named
        /// after the field, so renaming a marked field changes the file format.
        /// </summary>
        [AttributeUsage(AttributeTargets.Field)]
        private class PersistableAttribute : Attribute
        {
            public PersistableAttribute()
            {
            }
        }

        /// <summary>
        /// Used to store full image path.
        /// </summary>
        [PersistableAttribute()]
        private string _imagePath;
        [PersistableAttribute()]
        private float _dpiX;
        [PersistableAttribute()]
        private float _dpiY;
        [PersistableAttribute()]
        private int _width;
        [PersistableAttribute()]
        private int _height;
        [PersistableAttribute()]
        private float _rotate;
        /// <summary>
        /// Not marked, so Write never saves it. FromFile accepts it in place of the image file only
        /// when the stored image path no longer exists.
        /// </summary>
        private byte[] _imageData;
        private Image _image;
        #endregion

        #region *** Construction and Initializing methods:

        /// <summary>
        /// Hide standard constructors.
        /// </summary>
        private ImageEncapsulatedFormat()
        {
        }
        /// <summary>
        /// Create new ief object based a supported image file format. Supported file formats is all formats supported by editor and satoprint.exe.
        /// </summary>
        /// <param name="path">Pathname to file.</param>
        public ImageEncapsulatedFormat(string path)
        {
            // For a missing file nothing is loaded, and every field keeps its default. _image
            // stays null, so GetBitmap on such an object cannot produce an image.
            if (File.Exists(path))
            {
                try
                {
                    // the image reads its stream as long as it lives: a stream in memory, not the open file
                    _image = Image.FromStream(new MemoryStream(File.ReadAllBytes(path)));

                    _imagePath = path;
                    _width = _image.Width;
                    _height = _image.Height;
                    // A newly encapsulated image always starts unrotated.
                    _rotate = 0;
                    // The source resolution is kept so that GetBitmap can stamp it onto the bitmap
                    // it returns.
                    _dpiX = _image.HorizontalResolution;
                    _dpiY = _image.VerticalResolution;
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
        }
        #endregion
        #region *** Public Methods:

        /// <summary>
        /// Create encapuslated format object from file.
        /// </summary>
        /// <param name="path">Pathname to ief file</param>
        /// <returns>Encapsulated format object.</returns>
        static public ImageEncapsulatedFormat FromFile(string path)
        {
            ImageEncapsulatedFormat iefObject = null;

            if (File.Exists(path))
            {
                try
                {
                    iefObject = Read(path);

                    // The ief file holds only metadata and the image path, so the pixels are
                    // reloaded from the referenced file on every read.
                    if (File.Exists(iefObject._imagePath))
                    {
                        // get image from image file (kept in memory: the image reads its stream as long as it lives)
                        iefObject._image = Image.FromStream(new MemoryStream(File.ReadAllBytes(iefObject._imagePath)));
                    }
                    else if (iefObject._imageData == null || iefObject._imageData.Length == 0)
                    {
                        // Fails only when neither the referenced file nor in-memory data exists.
                        throw new FileNotFoundException("Encapsulated Image file not found.", path);
                    }

                }
                catch (Exception exception)
                {
                    throw exception;
                }
            }
            else
            {
                throw new FileNotFoundException("Image (ief) file not found.", path);
            }
            return iefObject;
        }

        /// <summary>
        /// Save to file.
        /// </summary>
        /// <param name="path">Pathname to ief file.</param>
        public void Save(string path)
        {
            this.Write(path);
        }

        /// <summary>
        /// Get a bitmap <see cref="Bitmap"/> object based on encapuslated properties.
        /// </summary>
        /// <returns>Bitmap object</returns>
        public Bitmap GetBitmap()
        {
            // The bitmap is scaled to the stored size, not the source size. For example, a stored
            // 200x100 over a 400x200 source gives a half-size copy. _image must be loaded.
            Bitmap bitmap = new Bitmap(_image, _width, _height);
            bitmap.SetResolution(_dpiX, _dpiY);
            return bitmap;
        }

        /// <summary>
        /// Write Encapsulated image object to disk.
        /// </summary>
        public void Write(string path)
        {
            StringWriter output = new StringWriter();
            XmlTextWriter write = new XmlTextWriter(output);

            try
            {
                write.Formatting = Formatting.Indented;

                write.WriteStartDocument();
                write.WriteStartElement("TelriviaImageEncapsulatedFormat");
                write.WriteAttributeString("ver", "1");

                // use reflection to find all property that should be saved.
                FieldInfo[] fiArr = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (FieldInfo fi in fiArr)
                {
                    // Element order follows the order GetFields returns, and Read looks elements
                    // up by name, so order does not matter when reading.
                    if (fi.GetCustomAttributes(typeof(PersistableAttribute), false).Length > 0)
                    {
                        object val = fi.GetValue(this);

                        // Arrays are skipped because ToString would write only the type name.
                        if (!(val is Array))
                        {
                            // Floats are written in the current culture's format, and Read parses
                            // them the same way, so writer and reader need matching cultures.
                            write.WriteElementString(fi.Name, val.ToString());
                        }
                    }
                }

                write.WriteEndElement();
                write.WriteEndDocument();

                File.WriteAllText(path, output.ToString());
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                write.Close();
                output.Close();
            }
        }

        /// <summary>
        /// Read Encapsulated object from file.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static private ImageEncapsulatedFormat Read(string path)
        {
            ImageEncapsulatedFormat f = new ImageEncapsulatedFormat();
            try
            {
                // load xml from disk.
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities in the file are not fetched.
                xmlDoc.XmlResolver = null;
                xmlDoc.LoadXml(File.ReadAllText(path));

                // use reflection to find all property that should be saved.
                FieldInfo[] fiArr = f.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic);
                foreach (FieldInfo fi in fiArr)
                {
                    if (fi.GetCustomAttributes(typeof(PersistableAttribute), false) != null)
                    {
                        // "//" matches the first element with this name anywhere in the document,
                        // not only under the root.
                        XmlNode node = xmlDoc.SelectSingleNode("//" + fi.Name);
                        if (node != null && fi.FieldType != typeof(string[]))
                        {
                            string val = node.InnerText;
                            // The text is parsed into the field's type. Text that cannot be parsed
                            // throws and ends the read.
                            fi.SetValue(f, Convert.ChangeType(val, fi.FieldType));
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return f;
        }
        #endregion
    }
}
