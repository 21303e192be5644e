/*
 * Fills an OpenDocument template. Load copies the template to a temporary file and parses its
 * content.xml and styles.xml. ParseFields collects the names of form controls, sections and text
 * placeholders from both documents into one name-keyed dictionary per kind. The caller sets Value
 * on those entries, ReplaceFields writes every non-null value back into the XML, and Save copies
 * the temporary file to the target and swaps in the edited entries. Load must come first, and a
 * successful Save deletes the temporary copy that it needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;

namespace sytevel.Common.Core.OpenDocument.Model
{
    internal class OpenDocumentFile
    {
        #region [Felder]

        /// <summary>
        /// Path of the temporary copy that Load makes, not the caller's file; Save copies from it
        /// and deletes it afterwards, so each Save needs its own Load before it.
        /// </summary>
        private string _TemplateFile;
        /// <summary>
        /// Parsed content.xml; null until Load, and Load throws if the archive has no entry with
        /// that name.
        /// </summary>
        private XDocument _Content;
        /// <summary>
        /// Parsed styles.xml; ParseFields and ReplaceFields handle it the same way as _Content,
        /// after it.
        /// </summary>
        private XDocument _Styles;
        /// <summary>
        /// Name-keyed tables filled by ParseFields; a name found in several elements or in both
        /// documents gets one entry, so one Value reaches all of those elements.
        /// </summary>
        private Dictionary<string, TextField> _TextFields;
        private Dictionary<string, DateField> _DateFields;
        private Dictionary<string, FixedTextField> _FixedTextFields;
        private Dictionary<string, Section> _Sections;
        private Dictionary<string, PlaceHolder> _PlaceHolders;
        private Dictionary<string, FormattedTextDateField> _FormattedTextDateFields;
        #endregion [Felder]

        /// <summary>
        /// Only the tables are created here; _Content, _Styles and _TemplateFile stay null until
        /// Load, so ParseFields, ReplaceFields or Save called before Load fail.
        /// </summary>
        public OpenDocumentFile()
        {
            _TextFields = new Dictionary<string, TextField>();
            _FixedTextFields = new Dictionary<string, FixedTextField>();
            _DateFields = new Dictionary<string, DateField>();
            _Sections = new Dictionary<string, Section>();
            _PlaceHolders = new Dictionary<string, PlaceHolder>();
            _FormattedTextDateFields = new Dictionary<string, FormattedTextDateField>();
        }

        #region [Properties]
        /// <summary>
        /// Each property returns the live dictionary, so a Value set on an entry, or an entry added
        /// by hand, is what ReplaceFields uses.
        /// </summary>
        public Dictionary<string, TextField> TextFields
        {
            get
            {
                return _TextFields;
            }
        }

        public Dictionary<string, DateField> DateFields
        {
            get
            {
                return _DateFields;
            }
        }

        public Dictionary<string, FixedTextField> FixedTextFields
        {
            get
            {
                return _FixedTextFields;
            }
        }

        public Dictionary<string, Section> Sections
        {
            get
            {
                return _Sections;
            }
        }

        public Dictionary<string, PlaceHolder> PlaceHolders
        {
            get
            {
                return _PlaceHolders;
            }
        }

        public Dictionary<string, FormattedTextDateField> FormattedTextDateFields
        {
            get
            {
                return _FormattedTextDateFields;
            }
        }
        #endregion [Properties]

        /// <summary>
        /// Leaves the caller's template untouched by working on a temporary copy; afterwards
        /// _Content and _Styles hold the parsed XML of the two entries.
        /// </summary>
        public void Load(string templateFile)
        {
            FileStream stream = null;
            try
            {
                // A missing template throws FileNotFoundException with the path, before anything
                // is copied.
                if (!File.Exists(templateFile))
                {
                    throw new FileNotFoundException(string.Format(@"Die Vorlagendatei '{0}' existiert nicht.", templateFile),templateFile);
                }

                // GetTempFileName creates an empty file, which File.Copy replaces with the
                // template because overwrite is true.
                string tempFileName = Path.GetTempFileName();
                File.Copy(templateFile, tempFileName, true);
                _TemplateFile = tempFileName;

                // The archive returned by ZipFile.Open is disposed after the loop; the temporary
                // copy itself is kept until Save has copied it to the target.
                using (ZipArchive archive = ZipFile.Open(_TemplateFile, ZipArchiveMode.Read, Encoding.UTF8))
                foreach (ZipArchiveEntry entry in archive.Entries)
                {
                    // entry.Name is the last segment of the entry path, so the match is on the
                    // file name only.
                    if (entry.Name == "content.xml")
                    {
                        // Only the unique name is used: the empty .tmp file is deleted, and the
                        // entry is extracted to the same name ending in .xml, because
                        // ExtractToFile without overwrite throws if the target exists.
                        string contentTempFileName = Path.GetTempFileName();
                        File.Delete(contentTempFileName);
                        contentTempFileName = Path.ChangeExtension(contentTempFileName, ".xml");
                        entry.ExtractToFile(contentTempFileName);

                        // The text is read as UTF-8 and parsed from the string; the extracted file
                        // is deleted only after the reader has closed it.
                        using(StreamReader sr = new StreamReader(contentTempFileName, Encoding.UTF8))
                        {
                            String content = sr.ReadToEnd();
                            _Content = new XDocument();
                            _Content = XDocument.Parse(content);
                            sr.Close();
                        }
                        File.Delete(contentTempFileName);
                    }

                    // Same steps for styles.xml; an archive without it still loads and leaves
                    // _Styles null.
                    if (entry.Name == "styles.xml")
                    {
                        string stylesTempFileName = Path.GetTempFileName();
                        File.Delete(stylesTempFileName);
                        stylesTempFileName = Path.ChangeExtension(stylesTempFileName, ".xml");
                        entry.ExtractToFile(stylesTempFileName);

                        using (StreamReader sr = new StreamReader(stylesTempFileName, Encoding.UTF8))
                        {
                            String styles = sr.ReadToEnd();
                            _Styles = new XDocument();
                            _Styles = XDocument.Parse(styles);
                            sr.Close();
                        }
                        File.Delete(stylesTempFileName);
                    }

                }

                // Only content.xml is required; without it the file is not accepted as an
                // OpenDocument archive.
                if (_Content == null)
                {
                    throw new InvalidOperationException(string.Format("Die Vorlagendatei '{0}' ist keine gültige OpenDocument Datei.", _TemplateFile));
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Copies the template copy to the target and then swaps in the edited content.xml and
        /// styles.xml entries. The template copy is deleted once the target is written.
        /// </summary>
        public void Save(string fileName, bool createDirIfNotExist, bool overwrite)
        {
            // Declared outside the try so that finally can close a writer left open when writing
            // throws; it is set to null after each normal Close so it is not closed twice.
            XmlWriter writer = null;
            try
            {
                // Plain string comparison with the temporary copy's path, so the target can never
                // be the file being copied from.
                if (_TemplateFile == fileName)
                {
                    throw new InvalidOperationException(string.Format("Die Vorlagendatei '{0}' und die Zieldatei '{1} dürfen nicht identisch sein.", _TemplateFile, fileName));
                }

                // A successful Save deletes the temporary copy at its end, so a second Save
                // without a new Load stops here.
                if (!File.Exists(_TemplateFile))
                {
                    throw new FileNotFoundException(string.Format("Die Vorlagendatei '{0}' existiert nicht.", _TemplateFile), _TemplateFile);
                }

                // With overwrite false an existing target is refused before anything is written;
                // with true, File.Copy below replaces it.
                if (!overwrite && File.Exists(fileName))
                {
                    throw new IOException(string.Format("Die Zieldatei '{0}' existiert bereits.", fileName));
                }

                // With createDirIfNotExist true, the target's directory is created together with
                // any missing parents; with false, it must already exist.
                if (createDirIfNotExist)
                {
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    {
                        if (Directory.CreateDirectory(Path.GetDirectoryName(fileName)) == null)
                        {
                            throw new IOException(string.Format("Das Verzeichnis '{0}' kann nicht erstellt werden.", Path.GetDirectoryName(fileName)));
                        }
                    }
                }
                else
                {
                    if (!Directory.Exists(Path.GetDirectoryName(fileName)))
                    {
                        throw new DirectoryNotFoundException(string.Format("Das Verzeichnis {0} für die Zieldatei existiert nicht.",Path.GetDirectoryName(fileName)));
                    }
                }

                // The target starts as an exact copy of the template, so every entry other than
                // content.xml and styles.xml keeps its original bytes.
                File.Copy(_TemplateFile, fileName, overwrite);
                if (!File.Exists(fileName))
                {
                    throw new IOException(string.Format("Das kopieren der Vorlagendatei in die Zieldatei {0} ist fehlgeschlagen.", fileName));
                }

                // Update mode allows entries to be deleted and added in place; the changes reach
                // the file when the archive is disposed.
                ZipArchive zipFile = ZipFile.Open(fileName, ZipArchiveMode.Update, System.Text.Encoding.UTF8);

                string contentEntryTempFileName = Path.GetTempFileName();
                // Each XDocument is written to its own temporary file, and the writer is closed
                // first so the file is complete before CreateEntryFromFile reads it.
                writer = XmlWriter.Create(contentEntryTempFileName);
                _Content.WriteTo(writer);
                writer.Close();
                writer = null;

                string stylesEntryTempFileName = Path.GetTempFileName();
                writer = XmlWriter.Create(stylesEntryTempFileName);
                _Styles.WriteTo(writer);
                writer.Close();
                writer = null;

                // The old entry is deleted first because ZipArchive allows two entries with the
                // same name; GetEntry matches the full entry name, here at the archive root.
                zipFile.GetEntry("content.xml").Delete();
                zipFile.CreateEntryFromFile(contentEntryTempFileName, "content.xml");

                zipFile.GetEntry("styles.xml").Delete();
                zipFile.CreateEntryFromFile(stylesEntryTempFileName, "styles.xml");
                // Dispose writes the updated archive; only after that are the temporary XML files
                // and the template copy deleted.
                zipFile.Dispose();

                File.Delete(contentEntryTempFileName);
                File.Delete(stylesEntryTempFileName);
                File.Delete(_TemplateFile);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
            }
        }

        /// <summary>
        /// Run after Load and before setting values. Each kind is taken from content.xml, then from
        /// styles.xml, and names already present are skipped, so running it again adds only new
        /// names and keeps values already set. Any failure, such as a matched element that lacks an
        /// attribute the queries read, is rethrown as InvalidOperationException with the cause as
        /// its inner exception.
        /// </summary>
        public void ParseFields()
        {
            try
            {
                ParseTextFields(_Content);
                ParseFixedTextFields(_Content);
                ParseDateFields(_Content);
                ParseSections(_Content);
                ParsePlaceHolders(_Content);
                ParseFormattedTextDateFields(_Content);

                ParseTextFields(_Styles);
                ParseFixedTextFields(_Styles);
                ParseDateFields(_Styles);
                ParseSections(_Styles);
                ParsePlaceHolders(_Styles);
                ParseFormattedTextDateFields(_Styles);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException(string.Format("Fehler beim parsen der Felder."), ex);
            }
        }

        /// <summary>
        /// Writes every non-null Value into both documents in memory; nothing reaches the disk
        /// until Save, and entries whose Value is null leave their elements as they are.
        /// </summary>
        public void ReplaceFields()
        {
            try
            {
                ReplaceTextFields(_Content);
                ReplaceFixedTextFields(_Content);
                ReplaceDateFields(_Content);
                ReplaceSections(_Content);
                ReplacePlaceHolders(_Content);
                ReplaceFormattedTextDateFields(_Content);

                ReplaceTextFields(_Styles);
                ReplaceFixedTextFields(_Styles);
                ReplaceDateFields(_Styles);
                ReplaceSections(_Styles);
                ReplacePlaceHolders(_Styles);
                ReplaceFormattedTextDateFields(_Styles);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// A name is the placeholder's text with its first and last character removed, so
        /// &lt;Kunde&gt; gives Kunde; text shorter than two characters makes Substring throw.
        /// </summary>
        private void ParsePlaceHolders(XDocument document)
        {
            try
            {
                // The select yields the assigned string, so phs is a sequence of names and the
                // entries are created in the loop below; the query is lazy, so an element lacking
                // text:placeholder-type throws during that loop.
                IEnumerable<string> phs = from XElement element in document.Descendants(XName.Get(PlaceHolder.XML_NAME, _Text.XML_NAMESPACE)) where element.Attribute(XName.Get("placeholder-type", _Text.XML_NAMESPACE)).Value == PlaceHolder.XML_PLACEHOLDER_TYPE select new PlaceHolder().Name = element.Value.Substring(1, element.Value.Length - 2);

                foreach (string name in phs)
                {
                    PlaceHolder ph = null;
                    // A name already present, from an earlier element or from content.xml, keeps
                    // its existing entry and Value.
                    if (!_PlaceHolders.TryGetValue(name, out ph))
                    {
                        ph = new PlaceHolder();
                        ph.Name = name;
                        _PlaceHolders.Add(name, ph);
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ParseSections(XDocument document)
        {
            try
            {
                // Section names come from the text:name attribute; a section without it throws
                // when the sequence is enumerated.
                IEnumerable<string> scs = from XElement element in document.Descendants(XName.Get(Section.XML_NAME, _Text.XML_NAMESPACE)) select new Section().Name = element.Attribute(XName.Get("name", _Text.XML_NAMESPACE)).Value;
                foreach (string name in scs)
                {
                    Section sc = null;
                    if (!_Sections.TryGetValue(name, out sc))
                    {
                        sc = new Section();
                        sc.Name = name;
                        _Sections.Add(name, sc);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ParseTextFields(XDocument document)
        {
            try
            {
                // First pass: form:textarea controls whose form:control-implementation equals
                // TextField's constant; other controls with that element name are ignored.
                IEnumerable<string> tfs = from XElement element in document.Descendants(XName.Get(TextField.XML_NAME, TextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", TextField.XML_NAMESPACE)).Value == TextField.XML_CONTROLIMPLEMENTATION select new TextField().Name = element.Attribute(XName.Get("name", TextField.XML_NAMESPACE)).Value;
                foreach (string name in tfs)
                {
                    TextField tf = null;
                    if (!_TextFields.TryGetValue(name, out tf))
                    {
                        tf = new TextField();
                        tf.Name = name;
                        _TextFields.Add(name, tf);
                    }
                }
                // Second pass over form:text controls fills the same dictionary, so a textarea and
                // a text control with one name share an entry.
                tfs = from XElement element in document.Descendants(XName.Get(TextField.XML_ALTERNATE_NAME, TextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", TextField.XML_NAMESPACE)).Value == TextField.XML_CONTROLIMPLEMENTATION select new TextField().Name = element.Attribute(XName.Get("name", TextField.XML_NAMESPACE)).Value;
                foreach (string name in tfs)
                {
                    TextField tf = null;
                    if (!_TextFields.TryGetValue(name, out tf))
                    {
                        tf = new TextField();
                        tf.Name = name;
                        _TextFields.Add(name, tf);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ParseFixedTextFields(XDocument document)
        {
            try
            {
                // Only form:fixed-text elements with the fixed-text control implementation count,
                // keyed by form:name.
                IEnumerable<string> fts = from XElement element in document.Descendants(XName.Get(FixedTextField.XML_NAME, FixedTextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", FixedTextField.XML_NAMESPACE)).Value == FixedTextField.XML_CONTROLIMPLEMENTATION select new FixedTextField().Name = element.Attribute(XName.Get("name", FixedTextField.XML_NAMESPACE)).Value;
                foreach (string name in fts)
                {
                    FixedTextField ft = null;
                    if (!_FixedTextFields.TryGetValue(name, out ft))
                    {
                        ft = new FixedTextField();
                        ft.Name = name;
                        _FixedTextFields.Add(name, ft);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ParseDateFields(XDocument document)
        {
            try
            {
                // Same pattern, using DateField's element name and control implementation.
                IEnumerable<string> dfs = from XElement element in document.Descendants(XName.Get(DateField.XML_NAME, DateField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", DateField.XML_NAMESPACE)).Value == DateField.XML_CONTROLIMPLEMENTATION select new DateField().Name = element.Attribute(XName.Get("name", DateField.XML_NAMESPACE)).Value;
                foreach (string name in dfs)
                {
                    DateField df = null;
                    if (!_DateFields.TryGetValue(name, out df))
                    {
                        df = new DateField();
                        df.Name = name;
                        _DateFields.Add(name, df);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ParseFormattedTextDateFields(XDocument document)
        {
            try
            {
                // form:formatted-text elements count here only when their control implementation
                // is the date-field one; other formatted-text controls are skipped.
                IEnumerable<string> dfs = from XElement element in document.Descendants(XName.Get(FormattedTextDateField.XML_NAME, FormattedTextDateField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", FormattedTextDateField.XML_NAMESPACE)).Value == FormattedTextDateField.XML_CONTROLIMPLEMENTATION select new FormattedTextDateField().Name = element.Attribute(XName.Get("name", FormattedTextDateField.XML_NAMESPACE)).Value;
                foreach (string name in dfs)
                {
                    FormattedTextDateField df = null;
                    if (!_FormattedTextDateFields.TryGetValue(name, out df))
                    {
                        df = new FormattedTextDateField();
                        df.Name = name;
                        _FormattedTextDateFields.Add(name, df);
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReplaceSections(XDocument document)
        {
            try
            {
                // Each text:section is looked up by its text:name; sections with no matching
                // entry, or whose entry has a null Value, are left alone.
                IEnumerable<XElement> els = from XElement element in document.Descendants(XName.Get(Section.XML_NAME, _Text.XML_NAMESPACE)) select element;
                foreach(XElement el in els)
                {
                   string name = el.Attribute(XName.Get("name", _Text.XML_NAMESPACE)).Value;
                    Section sc = null;
                    if (_Sections.TryGetValue(name, out sc))
                    {
                        if (sc.Value != null)
                        {
                            // The value is appended as a new text:p after the section's existing
                            // content; setting XElement.Value stores it as text, so markup
                            // characters are escaped rather than parsed, and each run of
                            // ReplaceFields appends another paragraph.
                            XElement newElement = new XElement(XName.Get("p", _Text.XML_NAMESPACE));
                            newElement.Value = sc.Value;
                            el.Add(newElement);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReplacePlaceHolders(XDocument document)
        {
            try
            {
                IEnumerable<XElement> els = from XElement element in document.Descendants(XName.Get(PlaceHolder.XML_NAME, _Text.XML_NAMESPACE)) where element.Attribute(XName.Get("placeholder-type", _Text.XML_NAMESPACE)).Value == PlaceHolder.XML_PLACEHOLDER_TYPE select element;
                // Placeholders to swap are collected here and replaced after all loops, because
                // replacing them while Descendants and parent.Nodes() are being enumerated would
                // change the sequences in use; keying by element records a placeholder only once
                // when several siblings lead to it.
                Dictionary<XElement, OpenDocumentElement> values = new Dictionary<XElement, OpenDocumentElement>();

                foreach (XElement el in els)
                {
                    PlaceHolder ph = null;
                    // Same name rule as ParsePlaceHolders: the text without its first and last
                    // character.
                    string name = el.Value.Substring(1, el.Value.Length - 2);

                    if (_PlaceHolders.TryGetValue(name, out ph))
                    {
                        if (ph.Value != null)
                        {
                            // The match is looked for among the parent's child elements: any child
                            // whose whole text is the name in angle brackets. With text <Kunde>
                            // the name is Kunde, and a child matches if its text is exactly
                            // <Kunde>; a placeholder written with other delimiters yields a name
                            // but no match.
                            XElement parent = el.Parent;

                            foreach(XNode n in parent.Nodes())
                            {
                                if(n.NodeType == XmlNodeType.Element)
                                {
                                    XElement e = (XElement)n;
                                    if (e.Value == "<" + ph.Name + ">")
                                    {
                                        // If the parent is in the text namespace, as a text:p is,
                                        // the matching element itself is queued to be replaced by
                                        // the value.
                                        if (parent.Name.Namespace == "urn:oasis:names:tc:opendocument:xmlns:text:1.0")
                                        {
                                            OpenDocumentElement ode = null;
                                            if (!values.TryGetValue(e, out ode))
                                            {
                                                OpenDocumentElement item = new OpenDocumentElement(e, ph.Value);
                                                values.Add(item.Element, item);
                                            }
                                        }
                                        else
                                        {
                                            // Under any other parent the placeholder stays, and
                                            // the value is appended at the parent's end as a new
                                            // text:p.
                                            XElement newElement = new XElement(XName.Get("p", _Text.XML_NAMESPACE));
                                            newElement.Value = ph.Value;
                                            parent.Add(newElement);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                foreach(KeyValuePair<XElement,OpenDocumentElement> kvp in values)
                {
                    // ReplaceWith with a string puts a text node where the placeholder element
                    // was, so the value sits at the same spot in the surrounding text.
                    kvp.Value.Element.ReplaceWith(kvp.Value.Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Matches the same two element kinds as ParseTextFields; a non-null Value goes into
        /// form:current-value, which SetAttributeValue adds or overwrites.
        /// </summary>
        private void ReplaceTextFields(XDocument document)
        {
            try
            {
                IEnumerable<XElement> tfs = from XElement element in document.Descendants(XName.Get(TextField.XML_NAME, TextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", TextField.XML_NAMESPACE)).Value == TextField.XML_CONTROLIMPLEMENTATION select element;

                foreach (XElement tf in tfs)
                {
                    TextField field = null;

                    string fieldName = tf.Attribute(XName.Get("name", TextField.XML_NAMESPACE)).Value;
                    if (_TextFields.TryGetValue(fieldName, out field))
                    {
                        if (field.Value != null)
                        {
                            tf.SetAttributeValue(XName.Get("current-value", TextField.XML_NAMESPACE), field.Value);
                        }
                    }
                }

                // The second query repeats the match for form:text controls.
                tfs = from XElement element in document.Descendants(XName.Get(TextField.XML_ALTERNATE_NAME, TextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", TextField.XML_NAMESPACE)).Value == TextField.XML_CONTROLIMPLEMENTATION select element;

                foreach (XElement tf in tfs)
                {
                    TextField field = null;

                    string fieldName = tf.Attribute(XName.Get("name", TextField.XML_NAMESPACE)).Value;
                    if (_TextFields.TryGetValue(fieldName, out field))
                    {
                        if (field.Value != null)
                        {
                            tf.SetAttributeValue(XName.Get("current-value", TextField.XML_NAMESPACE), field.Value);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReplaceFixedTextFields(XDocument document)
        {
            try
            {
                IEnumerable<XElement> fts = from XElement element in document.Descendants(XName.Get(FixedTextField.XML_NAME, FixedTextField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", FixedTextField.XML_NAMESPACE)).Value == FixedTextField.XML_CONTROLIMPLEMENTATION select element;

                foreach (XElement ft in fts)
                {
                    FixedTextField field = null;

                    string fieldName = ft.Attribute(XName.Get("name", FixedTextField.XML_NAMESPACE)).Value;
                    if (_FixedTextFields.TryGetValue(fieldName, out field))
                    {
                        if (field.Value != null)
                        {
                            // A fixed-text control has a label rather than a current value, so the
                            // value replaces form:label.
                            ft.SetAttributeValue(XName.Get("label", FixedTextField.XML_NAMESPACE), field.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReplaceDateFields(XDocument document)
        {
            try
            {
                IEnumerable<XElement> tfs = from XElement element in document.Descendants(XName.Get(DateField.XML_NAME, DateField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", DateField.XML_NAMESPACE)).Value == DateField.XML_CONTROLIMPLEMENTATION select element;

                foreach (XElement tf in tfs)
                {
                    DateField field = null;

                    string fieldName = tf.Attribute(XName.Get("name", DateField.XML_NAMESPACE)).Value;
                    if (_DateFields.TryGetValue(fieldName, out field))
                    {
                        if (field.Value != null)
                        {
                            // The string is written as given, with no date parsing or formatting.
                            tf.SetAttributeValue(XName.Get("current-value", DateField.XML_NAMESPACE), field.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void ReplaceFormattedTextDateFields(XDocument document)
        {
            try
            {
                IEnumerable<XElement> tfs = from XElement element in document.Descendants(XName.Get(FormattedTextDateField.XML_NAME, FormattedTextDateField.XML_NAMESPACE)) where element.Attribute(XName.Get("control-implementation", FormattedTextDateField.XML_NAMESPACE)).Value == FormattedTextDateField.XML_CONTROLIMPLEMENTATION select element;

                foreach (XElement tf in tfs)
                {
                    FormattedTextDateField field = null;

                    string fieldName = tf.Attribute(XName.Get("name", FormattedTextDateField.XML_NAMESPACE)).Value;
                    if (_FormattedTextDateFields.TryGetValue(fieldName, out field))
                    {
                        if (field.Value != null)
                        {
                            // As with DateField, the string goes into form:current-value
                            // unchanged.
                            tf.SetAttributeValue(XName.Get("current-value", FormattedTextDateField.XML_NAMESPACE), field.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
