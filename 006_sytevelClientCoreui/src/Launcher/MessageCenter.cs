/*
 * Filters message-center entries loaded from XML and tracks per-user display settings for them.
 * MessageCenterSettings.LoadMessages deserializes a MessageCenter file and asks it for the
 * messages active today, in the Testing environment only those addressed to one of the user's
 * groups. It creates a settings record for each newly seen file, reads each message's content from
 * a file beside the center file, and keeps the matching settings as RelevantMessageSettings.
 * HasNewMessage then reports whether any of those is not marked DoNotShowAgain, and Save writes
 * all settings back to XmlFile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using sytevel.Common.Core;
using sytevel.Common.Core.CloudService.Enumerations;
using sytevel.Common.Core.Xml;

namespace sytevel.Client.Core.ui.Launcher
{
    public class MessageCenter
    {
        #region Constructor
        public MessageCenter()
        {
            this.Messages = new List<Message>();
        }
        #endregion Constructor

        #region public Properties
        public List<Message> Messages { get; set; }
        #endregion public Properties

        #region public Methods
        /// <summary>
        /// Both bounds are inclusive against today's date. A comparison with a null DateTime? is
        /// false, so each bound needs its own null test to stay open; e.g. a message starting
        /// tomorrow is left out until then. Outside Testing the groups are ignored.
        /// </summary>
        public List<Message> GetRelevantMessages(EnvironmentType environmentType, List<string> userGroups)
        {
            List<Message> result = new List<Message>();
            DateTime compareDate = DateTime.Today;
            if (environmentType == EnvironmentType.Testing)
            {
                result = this.Messages.Where(m => (this.IsMemberOfAny(userGroups, m.DomainGroups.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries))) && (
                    ((compareDate >= m.StartDate || m.StartDate == null) && (compareDate <= m.EndDate || m.EndDate == null)))).ToList();
            }
            else
            {
                result = this.Messages.Where(m => (((compareDate >= m.StartDate || m.StartDate == null) && (compareDate <= m.EndDate || m.EndDate == null)))).ToList();
            }
            return result;
        }
        #endregion public Methods

        #region Private Members
        /// <summary>
        /// Case-insensitive; returns true at the first group name found in userGroups and false
        /// when either list is empty.
        /// </summary>
        private bool IsMemberOfAny(List<string> userGroups, string[] groupNames)
        {
            foreach (var groupName in groupNames)
            {
                if (userGroups.Where(g => g.Equals(groupName, StringComparison.OrdinalIgnoreCase)).Count() > 0) return true;
            }
            return false;
        }
        #endregion Private Members
    }

    public class MessageCenterSettings
    {
        public MessageCenterSettings()
        {
            this.MessageSettings = new List<MessageSettings>();
        }

        public List<MessageSettings> MessageSettings { get; set; }

        [XmlIgnore]
        public List<MessageSettings> RelevantMessageSettings { get; private set; }

        [XmlIgnore]
        public string XmlFile { get; set; }

        /// <summary>
        /// XmlFile is ignored by serialization, so the loaded object has none until the caller
        /// assigns it for Save.
        /// </summary>
        public static MessageCenterSettings Load(string messageCenterSettingsFile)
        {
            return XmlHelper.XmlUnSerialize<MessageCenterSettings>(messageCenterSettingsFile);
        }

        public void Save()
        {
            XmlHelper.XmlSerialize<MessageCenterSettings>(this, this.XmlFile);
        }

        public void LoadMessages(EnvironmentType environmentType, List<string> userGroups, string messageCenterFile)
        {
            // Throws when the path is empty, the file is missing or it cannot be deserialized.
            ExceptionFactory.ThrowIfArgumentIsNullOrEmpty(messageCenterFile, "messageCenterFile");
            ExceptionFactory.ThrowIf(!File.Exists(messageCenterFile), "Die Datei '{0}' für das Nachrichtencenter existiert nicht.", messageCenterFile);
            MessageCenter messageCenter = XmlHelper.XmlUnSerialize<MessageCenter>(messageCenterFile);
            ExceptionFactory.ThrowIf(messageCenter == null, "Das Nachrichtencenter '{0}' konnte nicht geladen werden.", messageCenterFile);
            List<Message> relevantMessages = messageCenter.GetRelevantMessages(environmentType, userGroups);
            foreach (var message in relevantMessages)
            {
                // Settings are found by file name ignoring case and only the first match is used;
                // new records start with DoNotShowAgain false so they count as new.
                MessageSettings messageSettings = this.MessageSettings.Where(ms => ms.File.Equals(message.File, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
                if (messageSettings == null)
                {
                    messageSettings = new MessageSettings();
                    messageSettings.File = message.File;
                    messageSettings.DoNotShowAgain = false;
                    this.MessageSettings.Add(messageSettings);
                }
                //content zuweisen
                messageSettings.Content = File.ReadAllText(Path.Combine(Path.GetDirectoryName(messageCenterFile), messageSettings.File));
            }
            this.RelevantMessageSettings = this.GetRelevantMessageSettings(relevantMessages);
        }

        /// <summary>
        /// Needs LoadMessages to have run first, since RelevantMessageSettings stays null until
        /// then.
        /// </summary>
        public bool HasNewMessage()
        {
            bool result = false;
            if (this.RelevantMessageSettings.Where(ms => ms.DoNotShowAgain == false).Count() > 0)
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Keeps settings whose File equals a relevant message's File compared with ==, so
        /// case-sensitively. Settings for messages no longer relevant stay in MessageSettings and
        /// are saved, but are left out here.
        /// </summary>
        private List<MessageSettings> GetRelevantMessageSettings(List<Message> messages)
        {
            List<MessageSettings> result = new List<MessageSettings>();
            result = this.MessageSettings.Where(ms => messages.Where(m => m.File == ms.File).Count() > 0).ToList();
            return result;
        }
    }

    /// <summary>
    /// Per-file state kept by MessageCenterSettings; only File and DoNotShowAgain are written to
    /// XML, and Content is filled from disk by LoadMessages.
    /// </summary>
    public class MessageSettings
    {
        public string File { get; set; }

        public bool DoNotShowAgain { get; set; }

        [XmlIgnore]
        public string Content { get; set; }

        [XmlIgnore]
        public string DomainGroups { get; set; }
    }
}
