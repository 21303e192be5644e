/*
 * Describes a saved statistic view. Its caption, description, chart settings and layout type are
 * written as XML to the path in File, while ID, Statistic and File itself stay out of the XML. Two
 * companion files sit beside File under the same name, with the extensions .layout and .state. The
 * load methods read them into memory streams, the save methods overwrite or create them, and
 * Delete removes them together with File before detaching the layout from its statistic. Each
 * method rethrows UnauthorizedAccessException with File's path in the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using sytevel.Common.Core.Xml;
using sytevel.Components.Statistik.bl.Helper;

namespace sytevel.Components.Statistik.bl.Model
{
    public class Layout
    {
        #region Constructor

        /// <summary>
        /// Statistic starts null and LayoutType is left at its enum default. Chart gets a fresh
        /// instance, so a new layout always has chart settings to serialize.
        /// </summary>
        public Layout()
        {
            this.Statistic = null;
            this.Caption = "Caption";
            this.Description = "Dies ist eine Beschreibung des Layouts.";
            this.Chart = new Chart();
        }

        #endregion Constructor

        /// <summary>
        /// ID, Statistic and File are excluded from serialization, so after loading from XML they
        /// keep their defaults until the caller assigns them.
        /// </summary>
        [XmlIgnore()]
        public string ID { get; set; }

        [XmlIgnore()]
        public Statistic Statistic { get; set; }

        /// <summary>
        /// The companion paths are built by cutting File's extension off its full path and
        /// appending a new one, e.g. "C:\V\Umsatz.xml" becomes "C:\V\Umsatz.layout". A File without
        /// an extension simply gets ".layout" appended.
        /// </summary>
        [XmlIgnore()]
        public string File { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public Chart Chart { get; set; }

        public Enumerations.LayoutType LayoutType { get; set; }

        /// <summary>
        /// Only User layouts can be deleted; every other type throws. Each of the three files is
        /// deleted only if present. Statistic must be assigned, because removal from its Layouts
        /// list runs after the files are gone.
        /// </summary>
        public void Delete()
        {
            try
            {
                if (this.LayoutType == Enumerations.LayoutType.User)
                {
                    FileInfo file = new FileInfo(this.File);
                    string layoutFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".layout";
                    if (System.IO.File.Exists(layoutFile))
                    {
                        System.IO.File.Delete(layoutFile);
                    }

                    string stateFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".state";
                    if (System.IO.File.Exists(stateFile))
                    {
                        System.IO.File.Delete(stateFile);
                    }

                    if (System.IO.File.Exists(this.File))
                    {
                        System.IO.File.Delete(this.File);
                    }

                    this.Statistic.Layouts.Remove(this);
                }
                else
                {
                    throw new Exception(String.Format("Die Ansicht '{0}' kann nicht gelöscht werden, da es sich hierbei nicht um eine benutzerdefinierte Ansicht handelt.", Caption));
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // The message names File even when the denied path was a companion file; the
                // original exception is kept as the inner exception.
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns an empty stream when no .layout file exists. Otherwise it returns the stream
        /// produced by LayoutStreamHelper.CleanUpLayoutStream from the file's bytes. The file is
        /// opened with FileShare.None, so other openers are blocked while it is read.
        /// </summary>
        public MemoryStream LoadLayoutStream()
        {
            MemoryStream stream = new MemoryStream();

            FileStream layoutStream = null;
            try
            {
                FileInfo file = new FileInfo(this.File);
                string layoutFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".layout";
                if (System.IO.File.Exists(layoutFile))
                {
                    layoutStream = new FileStream(layoutFile, FileMode.Open, FileAccess.Read, FileShare.None);

                    // SetLength grows the internal buffer so GetBuffer exposes room for the whole
                    // file. The (int) cast limits this to files below 2 GB.
                    stream.SetLength(layoutStream.Length);

                    layoutStream.Read(stream.GetBuffer(), 0, (int)layoutStream.Length);
                    stream = LayoutStreamHelper.CleanUpLayoutStream(stream);
                }

                return stream;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (layoutStream != null)
                {
                    layoutStream.Close();
                }
            }
        }

        /// <summary>
        /// Same as LoadLayoutStream, but the bytes are returned without cleanup and other readers
        /// may share the file while it is open.
        /// </summary>
        public MemoryStream LoadStateStream()
        {
            MemoryStream stream = new MemoryStream();

            FileStream stateStream = null;
            try
            {
                FileInfo file = new FileInfo(this.File);
                string stateFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".state";
                if (System.IO.File.Exists(stateFile))
                {
                    stateStream = new FileStream(stateFile, FileMode.Open, FileAccess.Read, FileShare.Read);

                    stream.SetLength(stateStream.Length);

                    stateStream.Read(stream.GetBuffer(), 0, (int)stateStream.Length);
                }

                return stream;
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                if (stateStream != null)
                {
                    stateStream.Close();
                }
            }
        }

        /// <summary>
        /// Template layouts are refused. Any other type runs the incoming stream through the same
        /// cleanup used on loading, then writes the result. WriteTo copies the memory stream's
        /// whole content regardless of its Position.
        /// </summary>
        public void SaveLayoutStream(MemoryStream layoutStream)
        {
            FileStream stream = null;
            try
            {
                if (this.LayoutType == Enumerations.LayoutType.Template)
                {
                    throw new Exception(String.Format("Die Ansicht '{0}' kann nicht gespeichert werden, da es sich nicht um eine benutzerdefinierte Ansicht handelt.", Caption));
                }

                FileInfo file = new FileInfo(this.File);
                string layoutFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".layout";
                layoutStream = LayoutStreamHelper.CleanUpLayoutStream(layoutStream);
                // An existing file is truncated and rewritten; otherwise CreateNew is used, which
                // throws IOException if the file appears between the check and the open.
                if (System.IO.File.Exists(layoutFile))
                {
                    stream = new FileStream(layoutFile, FileMode.Truncate, FileAccess.ReadWrite);
                }
                else
                {
                    stream = new FileStream(layoutFile, FileMode.CreateNew, FileAccess.ReadWrite);
                }
                layoutStream.WriteTo(stream);
                stream.Flush();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception)
            {
                throw;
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
        /// Unlike SaveLayoutStream, this checks no layout type and applies no cleanup, so Template
        /// layouts can still persist their state.
        /// </summary>
        public void SaveStateStream(MemoryStream stateStream)
        {
            FileStream stream = null;
            try
            {
                FileInfo file = new FileInfo(this.File);
                string stateFile = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length) + ".state";
                if (System.IO.File.Exists(stateFile))
                {
                    stream = new FileStream(stateFile, FileMode.Truncate, FileAccess.ReadWrite);
                }
                else
                {
                    stream = new FileStream(stateFile, FileMode.CreateNew, FileAccess.ReadWrite);
                }
                stateStream.WriteTo(stream);
                stream.Flush();
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception)
            {
                throw;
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
        /// Writes only the serializable properties to File, which must already be set.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlHelper.XmlSerialize<Layout>(this, File);
            }
            catch (UnauthorizedAccessException ex)
            {
                throw new UnauthorizedAccessException(String.Format("Fehlende Berechtigung beim Zugriff auf '{0}'.", File), ex);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
