/*
 * Loads, once per process, the layout for image information overlays from an imageinfo.xml file in
 * the machine-wide application data folder. The file supplies tag definitions with per-culture
 * descriptions, text boxes placed by alignment with a font size, a color and their tags, and a
 * list of exam information tags. Instance reads the culture from the registry, calls LoadSettings,
 * and only then publishes the object. GetInfoGroups and GetExamInfoTags hand out the results, and
 * MustAccessFile reports whether any defined tag lies outside the fixed property names. Tag
 * definitions are read first because groups and exam information refer to them by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using Microsoft.Win32;

namespace OnepixClient.Controls.CommonControls
{
    /// <summary>
    /// Hanterar informationen i fönstret med bildinformation
    /// </summary>
    public sealed class ImageInformationSettings
    {
        /// <summary>
        /// Volatile keeps the unlocked null check in Instance from seeing a stale reference.
        /// </summary>
        private static volatile ImageInformationSettings instance;
        /// <summary>
        /// Lock object used only while the first instance is created; later reads take no lock.
        /// </summary>
        private static object syncRoot = new Object();
        /// <summary>
        /// Only the directory part of this path is checked in LoadSettings; the file it names is
        /// not read here.
        /// </summary>
        private string cdrXmlPath = GetCDRSettingsFilePath();
        /// <summary>
        /// Culture name set by Instance before LoadSettings runs; it picks which description
        /// element of a tag definition is used.
        /// </summary>
        private string LOCALIZATION = "";
        /// <summary>
        /// True when at least one tag definition names a tag outside CDR_PROPERTYLIST; only the
        /// tagdef pass sets it.
        /// </summary>
        private bool m_mustAccessFile;
        /// <summary>
        /// Tag definitions keyed by their id attribute; infogroup and examinfo references look
        /// entries up here, so this must be filled first.
        /// </summary>
        private Dictionary<String, DicomTagInfo> imageInfoTags = new Dictionary<string, DicomTagInfo>();
        /// <summary>
        /// One entry per infogroup element, in document order.
        /// </summary>
        private List<TextBoxInfo> infoGroups = new List<TextBoxInfo>();
        /// <summary>
        /// Tags named by examinfo tagref elements, in document order; ids with no definition are
        /// left out.
        /// </summary>
        private List<DicomTagInfo> examInfoTags = new List<DicomTagInfo>();

        ///
        /// CDRs properties
        ///
        private Dictionary<String, String> CDR_PROPERTYLIST = new Dictionary<string, string>() {
                                                                                                    { "AcqDate", "" },
                                                                                                    { "AnatomicRegion", "" },
                                                                                                    { "AnatomicRegionMod", "" },
                                                                                                    { "AnatomicStructure", "" },
                                                                                                    { "AnatomicStructureMod", "" },
                                                                                                    { "BitsAlloc", "" },
                                                                                                    { "BitsStored", "" },
                                                                                                    { "CalibDate", "" },
                                                                                                    { "ClassUID", "" },
                                                                                                    { "Comments", "" },
                                                                                                    { "Compression", "" },
                                                                                                    { "Depth", "" },
                                                                                                    { "Height", "" },
                                                                                                    { "HighBit", "" },
                                                                                                    { "HorizontalFlip", "" },
                                                                                                    { "ImageDate", "" },
                                                                                                    { "ImageFileName", "" },
                                                                                                    { "ImageSize", "" },
                                                                                                    { "ImageSource", "" },
                                                                                                    { "ImageType", "" },
                                                                                                    { "Laterality", "" },
                                                                                                    { "MicronsPerPixel", "" },
                                                                                                    { "MicronsPerPixelCal", "" },
                                                                                                    { "ModifiedDate", "" },
                                                                                                    { "Number", "" },
                                                                                                    { "Photometric", "" },
                                                                                                    { "PixelRep", "" },
                                                                                                    { "PlanarConfig", "" },
                                                                                                    { "Rotation", "" },
                                                                                                    { "SamplesPerPixel", "" },
                                                                                                    { "SensorMode", "" },
                                                                                                    { "SensorNumber", "" },
                                                                                                    { "UID", "" },
                                                                                                    { "Width", "" },
                                                                                                    };

        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private ImageInformationSettings()
        {
        }

        /// <summary>
        /// For example, a tagdef whose tag is Width leaves this false, while a tag name missing
        /// from the property list sets it.
        /// </summary>
        public bool MustAccessFile
        {
            get { return m_mustAccessFile; }
        }

        public bool ContainsKey( String tag )
        {
            // Checks only the fixed property names, not the tags loaded from the XML file; the
            // match is case-sensitive, so width does not match Width.
            return CDR_PROPERTYLIST.ContainsKey( tag );
        }

        /// <summary>
        /// GetCDRSettingsFilePath
        /// Get the full path to the CDR settings file CDRSettings.xml in the common application data folder.
        /// </summary>
        /// <returns></returns>
        private static string GetCDRSettingsFilePath()
        {
            // Builds the path under the machine-wide application data folder; neither the folder
            // nor the file is checked for existence here.
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + @"\Schick Technologies\CDR\CDRSettings.xml";
        }

        public static ImageInformationSettings Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                        {
                            // Set up in full before it is published, so no other thread sees it
                            // half loaded and the settings are read only once.
                            ImageInformationSettings settings = new ImageInformationSettings();
                            // Registry.GetValue returns the en-US default when the Culture value
                            // is absent, but null when the key itself is missing; a null culture
                            // joins into the XPath in LoadSettings as an empty string.
                            settings.LOCALIZATION = (String)Registry.GetValue(
                                            @"HKEY_LOCAL_MACHINE\SOFTWARE\Schick Technologies, Inc.\CDR\Language", "Culture", "en-US");
                            // Load the settings file
                            settings.LoadSettings();
                            // LoadSettings may return false on a missing or unreadable file, but
                            // the instance is published either way with whatever lists were
                            // filled, possibly none.
                            instance = settings;
                        }
                    }
                }
                return instance;
            }
        }

        private static string AppDataPath
        {
            get
            {
                // LoadSettings reads imageinfo.xml from this folder under the machine-wide
                // application data folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Belvoto AB\Onepix");
            }
        }

        /// <summary>
        /// Reads the file in three passes that must stay in this order: tag definitions, then zoom
        /// info groups, then exam information, because the last two resolve tagref ids against the
        /// definitions. It returns true only when every pass finishes; any exception stops reading
        /// at that point and returns false, keeping whatever was added before it.
        /// </summary>
        private bool LoadSettings()
        {
            m_mustAccessFile = false;
            bool returnValue = false;
            try
            {
                // Check if the path to the CDRsettings is set
                String directoryPath = Path.GetDirectoryName( cdrXmlPath );
                // The throw lands in the catch below, so an empty directory part only makes the
                // load return false.
                if ( string.IsNullOrEmpty( directoryPath ) ) {
                    throw new Exception( "ImageInformationSettings not initialized with cdrSettingsPath" );
                }

                // Locate the xml-file
                string filePath = Path.Combine( AppDataPath, "imageinfo.xml" );
                // A missing file is not an error: the method returns false and every list stays
                // empty.
                if ( !File.Exists( filePath ) ) {
                    return false;
                }

                XmlDocument doc = new XmlDocument();
                doc.Load( filePath );

                //
                // read TAGDEFS Tags
                //
                foreach ( XmlNode node in doc.SelectNodes( "//tagdefs/tagdef" ) )
                {
                    // A tagdef without an id attribute or a tag element throws here, which ends
                    // the load.
                    String id = node.Attributes[ "id" ].Value;
                    String tag = node.SelectSingleNode( "tag" ).InnerText;
                    // Prefers the description whose culture attribute equals LOCALIZATION, e.g.
                    // culture='sv-SE' when the registry holds sv-SE; otherwise the first
                    // description child is taken below.
                    XmlNode descNode = node.SelectSingleNode( "description" + "[@culture='" + LOCALIZATION + "']" );
                    if ( descNode == null )
                    {
                        descNode = node.SelectSingleNode( "description" );
                    }
                    // A tagdef with no description child at all throws here and ends the load.
                    String descr = descNode.InnerText;

                    // check if the tag is not one of the known CDR properties
                    if ( !CDR_PROPERTYLIST.ContainsKey( tag ) ) {
                        // One unknown tag is enough, and nothing in the pass sets the flag back to
                        // false.
                        m_mustAccessFile = true;
                    }

                    DicomTagInfo tagInfo = new DicomTagInfo( id, tag, descr );
                    // Add throws on a repeated id, so a second tagdef with the same id stops the
                    // load there and no groups or exam tags are read.
                    imageInfoTags.Add( id, tagInfo );
                }

                //
                // Read ZOOMINFO Tags
                //

                // Get default fontsize 
                XmlNode fsNode = doc.SelectSingleNode( "//zoominfo/fontsize" );
                // If the text is not an integer, TryParse leaves 0, so every group gets font size
                // 0.
                Int32 defaultfs = 0;
                Int32.TryParse( fsNode.InnerText, out defaultfs );

                // Get default color
                Color defaultc = Color.FromRgb( 255, 0, 0 );
                // Red remains the default unless a six-character hex color is given.
                XmlNode colorNode = doc.SelectSingleNode( "//zoominfo/color" );
                if ( colorNode != null ) {
                    String hex = colorNode.InnerText;
                    // Other lengths are ignored and red is kept. Each pair of characters is one
                    // channel in red, green, blue order, so 00FF80 gives r 0, g 255, b 128;
                    // non-hex characters make Convert throw, which ends the load.
                    if ( hex.Length == 6 ) {
                        byte r = ( byte )Convert.ToInt32( hex.Substring( 0, 2 ), 16 );
                        byte g = ( byte )Convert.ToInt32( hex.Substring( 2, 2 ), 16 );
                        byte b = ( byte )Convert.ToInt32( hex.Substring( 4, 2 ), 16 );
                        defaultc = Color.FromRgb( r, g, b );
                    }
                }

                // Extract zoomboxlayouts for each infogroup
                foreach ( XmlNode nodeInfoGroup in doc.SelectNodes( "//zoominfo/infogroup" ) )
                {
                    // Both attributes must exist; ToLower makes the comparison case-insensitive,
                    // so Left and LEFT both match.
                    String vert = nodeInfoGroup.Attributes[ "vertical" ].Value;
                    String hor = nodeInfoGroup.Attributes[ "horizontal" ].Value;
                    TextBoxInfo textboxinfo = null;
                    // Six placements are recognised: horizontal left or right combined with
                    // vertical upper, center or lower, which map to Top, Center and Bottom.
                    if ( "left".Equals( hor.ToLower() ) ) {
                        if ( "upper".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Top, HorizontalAlignment.Left, defaultfs );
                        }
                        else if ( "center".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Center, HorizontalAlignment.Left, defaultfs );
                        }
                        else if ( "lower".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Bottom, HorizontalAlignment.Left, defaultfs );
                        }
                    }
                    else if ( "right".Equals( hor.ToLower() ) ) {
                        if ( "upper".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Top, HorizontalAlignment.Right, defaultfs );
                        }
                        else if ( "center".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Center, HorizontalAlignment.Right, defaultfs );
                        }
                        else if ( "lower".Equals( vert.ToLower() ) ) {
                            textboxinfo = new TextBoxInfo( VerticalAlignment.Bottom, HorizontalAlignment.Right, defaultfs );
                        }
                    }
                    // Each group starts with the default color; a color child of its own overrides
                    // it just below.
                    textboxinfo.Color = defaultc;

                    // Kolla efter color
                    XmlNode colorboxNode = nodeInfoGroup.SelectSingleNode( "color" );
                    if ( colorboxNode != null ) {
                        String hex = colorboxNode.InnerText;
                        // Same six-character rule as the default color, but a bad length keeps the
                        // file's default rather than red.
                        if ( hex.Length == 6 ) {
                            byte r = ( byte )Convert.ToInt32( hex.Substring( 0, 2 ), 16 );
                            byte g = ( byte )Convert.ToInt32( hex.Substring( 2, 2 ), 16 );
                            byte b = ( byte )Convert.ToInt32( hex.Substring( 4, 2 ), 16 );
                            textboxinfo.Color = Color.FromRgb( r, g, b );
                        }
                    }

                    // starta grabbing av childnodes
                    foreach ( XmlNode nodeTagref in nodeInfoGroup.SelectNodes( "tagref" ) )
                    {
                        // Tags are added in the order of the tagref elements; an id with no tagdef
                        // is skipped silently, and the same id may be added more than once.
                        String tag = nodeTagref.Attributes[ "id" ].Value;
                        if ( imageInfoTags.ContainsKey( tag ) ) {
                            textboxinfo.AddTag( imageInfoTags[ tag ] );
                        }
                    }

                    // lägg till infogroup-inställningarna i listan
                    infoGroups.Add( textboxinfo );
                }

                //
                // Read Patient information in the exam-tag (Name and ID)
                //
                foreach ( XmlNode nodeInfoGroup in doc.SelectNodes( "//examinfo/tagref" ) )
                {
                    // Only direct tagref children of examinfo are read, and unknown ids are
                    // skipped as in the groups.
                    String tag = nodeInfoGroup.Attributes[ "id" ].Value;
                    if ( imageInfoTags.ContainsKey( tag ) ) {
                        examInfoTags.Add( imageInfoTags[ tag ] );
                    }
                }

                // Reached only when all three passes finished without an exception.
                returnValue = true;
            }
            catch ( Exception ) { /* Something is wrong with the xml-file. Use standard options instead */ }
            return returnValue;
        }

        public List<TextBoxInfo> GetInfoGroups()
        {
            // Returns the shared list itself, so a change made by one caller is seen by every
            // other caller of Instance.
            return infoGroups;
        }

        public List<DicomTagInfo> GetExamInfoTags()
        {
            // Also the shared list, ordered as the examinfo tagref elements, and empty when
            // loading stopped before the exam pass.
            return examInfoTags;
        }
    }
}
