// Replacement for the maker's DBDentalShareConnector library (not to be had): keeps the
// conversations about the projects, built from the transfers' .transfermetadata files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DBDentalShareConnector.Model;

namespace DBDentalShareConnector
{
    public class ConversationManager
    {
        private static readonly Lazy<ConversationManager> _instance = new Lazy<ConversationManager>(() => new ConversationManager());
        private readonly Dictionary<Guid, Conversation> _conversations = new Dictionary<Guid, Conversation>();
        private readonly Dictionary<Guid, int> _pendingTasks = new Dictionary<Guid, int>();

        public static ConversationManager Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// A transfer could not be made part of a conversation (conversation, reason).
        /// </summary>
        public event Action<Conversation, string> ConversationCreationFailed;

        /// <summary>
        /// A transfer reported a new status of a project.
        /// </summary>
        public event ProjectStatusUpdatedHandler StatusUpdated;

        /// <summary>
        /// Adds the transfer to its conversation, which is created when it is the first one.
        /// Unless <paramref name="onDemand"/> (the transfer is only being read again), a status it
        /// carries is reported by <see cref="StatusUpdated"/>. Null when the transfer names no
        /// conversation.
        /// </summary>
        public Conversation AddOrCreateConversation(DentalshareTransferMetadata metadata, string projectPath, string projectName, bool onDemand)
        {
            Conversation conversation;
            lock (_conversations)
            {
                if (!_conversations.TryGetValue(metadata.ThreadGUID, out conversation))
                {
                    conversation = new Conversation { ThreadGuid = metadata.ThreadGUID, ProjectGuid = metadata.ProjectGUID, ProjectName = projectName };
                    if (metadata.ThreadGUID == Guid.Empty)
                    {
                        var failed = ConversationCreationFailed;
                        if (failed != null)
                        {
                            failed(conversation, "The transfer " + metadata.FileName + " names no conversation.");
                        }
                        return null;
                    }
                    _conversations[metadata.ThreadGUID] = conversation;
                }
                conversation.ProjectPath = projectPath;
                if (conversation.Partner == null)
                {
                    conversation.Partner = metadata.IsResponse ? metadata.Recipient : metadata.Sender;
                }
                bool known = conversation.Transfers.Any(t => t.Date == metadata.Date && t.Sender == metadata.Sender && t.StatusUpdate == metadata.StatusUpdate);
                if (known)
                {
                    return conversation;
                }
                conversation.Transfers.Add(metadata);
                conversation.Transfers.Sort((a, b) => a.Date.CompareTo(b.Date));
            }
            var updated = StatusUpdated;
            if (!onDemand && metadata.StatusUpdateSpecified && updated != null)
            {
                updated(metadata.ProjectGUID, metadata.StatusUpdate);
            }
            return conversation;
        }

        /// <summary>
        /// The conversations of a project, read again from the transfers in its folder. A new
        /// conversation of a project received from a DentalShare laboratory goes to that
        /// laboratory (<paramref name="dentalShareLabName"/>, else null).
        /// </summary>
        public List<Conversation> GetConversations(Guid projectGuid, string projectPath, string projectId, string dentalShareLabName)
        {
            ReadTransfers(projectPath, projectId);
            lock (_conversations)
            {
                List<Conversation> list = _conversations.Values
                    .Where(c => (projectGuid != Guid.Empty && c.ProjectGuid == projectGuid) || SamePath(c.ProjectPath, projectPath))
                    .OrderByDescending(c => c.LastUpdate).ToList();
                foreach (Conversation conversation in list.Where(c => string.IsNullOrEmpty(c.Partner)))
                {
                    conversation.Partner = dentalShareLabName;
                }
                return list;
            }
        }

        /// <summary>
        /// The status of the newest conversation of the project folder that reported one.
        /// </summary>
        public string GetLastConversationStatus(string projectPath)
        {
            lock (_conversations)
            {
                return _conversations.Values.Where(c => SamePath(c.ProjectPath, projectPath) && c.LastStatus != null)
                    .OrderByDescending(c => c.LastUpdate).Select(c => c.LastStatus).FirstOrDefault();
            }
        }

        /// <summary>
        /// Whether an upload of the project is still running.
        /// </summary>
        public bool IsAnyTaskPendingForProject(Guid projectGuid)
        {
            lock (_pendingTasks)
            {
                return _pendingTasks.ContainsKey(projectGuid);
            }
        }

        /// <summary>
        /// Whether the project was sent to a partner (a conversation has a transfer that was not
        /// received).
        /// </summary>
        public bool IsSentToPartner(Guid projectGuid)
        {
            lock (_conversations)
            {
                return _conversations.Values.Any(c => c.ProjectGuid == projectGuid && c.Transfers.Any(t => !t.IsResponse));
            }
        }

        /// <summary>
        /// Forgets the conversations of a project that is no longer shown; they are read again from
        /// its folder when asked for.
        /// </summary>
        public void ReleaseProjectWatch(Guid projectGuid)
        {
            lock (_conversations)
            {
                foreach (Guid thread in _conversations.Values.Where(c => c.ProjectGuid == projectGuid).Select(c => c.ThreadGuid).ToList())
                {
                    _conversations.Remove(thread);
                }
            }
        }

        internal void RaiseStatusUpdated(Guid projectGuid, string status)
        {
            StatusUpdated?.Invoke(projectGuid, status);
        }

        internal void BeginTask(Guid projectGuid)
        {
            lock (_pendingTasks)
            {
                int count;
                _pendingTasks.TryGetValue(projectGuid, out count);
                _pendingTasks[projectGuid] = count + 1;
            }
        }

        internal void EndTask(Guid projectGuid)
        {
            lock (_pendingTasks)
            {
                if (--_pendingTasks[projectGuid] == 0)
                {
                    _pendingTasks.Remove(projectGuid);
                }
            }
        }

        /// <summary>
        /// The conversation of a project to continue: its newest one, else null.
        /// </summary>
        internal Conversation FindLatest(Guid projectGuid)
        {
            lock (_conversations)
            {
                return _conversations.Values.Where(c => c.ProjectGuid == projectGuid).OrderByDescending(c => c.LastUpdate).FirstOrDefault();
            }
        }

        private void ReadTransfers(string projectPath, string projectName)
        {
            if (string.IsNullOrEmpty(projectPath) || !Directory.Exists(projectPath))
            {
                return;
            }
            foreach (string file in Directory.GetFiles(projectPath, "*" + DentalshareTransferMetadata.Extension))
            {
                DentalshareTransferMetadata metadata = DentalshareTransferMetadata.Load(file);
                if (metadata != null)
                {
                    AddOrCreateConversation(metadata, projectPath, projectName, true);
                }
            }
        }

        private static bool SamePath(string a, string b)
        {
            return a != null && b != null
                && string.Equals(Path.GetFullPath(a).TrimEnd('\\', '/'), Path.GetFullPath(b).TrimEnd('\\', '/'), StringComparison.OrdinalIgnoreCase);
        }
    }
}
