/*
 * Holds static lookup tables for a sensor that reads cmdlet output. Each work item's array pairs a
 * channel number with the property that channel reads, and the channels run from 1 in array order.
 * Mailbox and PublicFolder share channels 1 to 4 and differ only in the time property on channel
 * 5. Database and Backup read different properties from the same cmdlets. Units sorts every
 * property name into a conversion group. ContentIndexStates and DbStates turn a state text into
 * its channel number, for example "Dismounted" gives 8 and "Crawling" gives 1. Their keys are
 * compared case-sensitively under the default comparer.
 */
using System;
using System.Collections.Generic;

namespace ExchangeSensorPS
{
    /// <summary>
    /// The channels of each work item (channel id and the cmdlet property it reads) and the unit
    /// groups and state codes that ParseStatis uses to turn a property into a channel value.
    /// </summary>
    public static class Types
    {
        public enum MethodTypes
        {
            MetaMethod,
            WorkMethod
        }

        /// <summary>Get-MailboxStatistics</summary>
        public static readonly Tuple<int, string>[] Mailbox =
        {
            new Tuple<int, string>(1, "TotalItemSize"),
            new Tuple<int, string>(2, "ItemCount"),
            new Tuple<int, string>(3, "TotalDeletedItemSize"),
            new Tuple<int, string>(4, "DeletedItemCount"),
            new Tuple<int, string>(5, "LastLogonTime")
        };

        /// <summary>Get-PublicFolderStatistics</summary>
        public static readonly Tuple<int, string>[] PublicFolder =
        {
            new Tuple<int, string>(1, "TotalItemSize"),
            new Tuple<int, string>(2, "ItemCount"),
            new Tuple<int, string>(3, "TotalDeletedItemSize"),
            new Tuple<int, string>(4, "DeletedItemCount"),
            new Tuple<int, string>(5, "LastModificationTime")
        };

        /// <summary>Get-MailboxDatabase -Status / Get-PublicFolderDatabase -Status</summary>
        public static readonly Tuple<int, string>[] Database =
        {
            new Tuple<int, string>(1, "DatabaseSize"),
            new Tuple<int, string>(2, "AvailableNewMailboxSpace"),
            new Tuple<int, string>(3, "Mounted"),
            new Tuple<int, string>(4, "CircularLoggingEnabled")
        };

        /// <summary>Get-MailboxDatabase -Status / Get-PublicFolderDatabase -Status</summary>
        public static readonly Tuple<int, string>[] Backup =
        {
            new Tuple<int, string>(1, "LastFullBackup"),
            new Tuple<int, string>(2, "LastIncrementalBackup"),
            new Tuple<int, string>(3, "BackupInProgress")
        };

        /// <summary>
        /// Get-MailboxDatabaseCopyStatus; ActiveCopy comes before ActiveDatabaseCopy, which reads
        /// the value ActiveCopy stored.
        /// </summary>
        public static readonly Tuple<int, string>[] DatabaseDAG =
        {
            new Tuple<int, string>(1, "ActiveCopy"),
            new Tuple<int, string>(2, "Status"),
            new Tuple<int, string>(3, "ContentIndexState"),
            new Tuple<int, string>(4, "CopyQueueLength"),
            new Tuple<int, string>(5, "ReplayQueueLength"),
            new Tuple<int, string>(6, "ActivationSuspended"),
            new Tuple<int, string>(7, "LastInspectedLogTime"),
            new Tuple<int, string>(8, "ActiveDatabaseCopy"),
            new Tuple<int, string>(9, "ContentIndexErrorMessage")
        };

        /// <summary>
        /// Keys are conversion groups and values are property names in lowercase, so a property
        /// must be lowercased before it can match; for example "TotalItemSize" is found under
        /// "Size" and "LastInspectedLogTime" under "timesince". Every property of the arrays
        /// appears in exactly one group. Group keys mix case ("Size", "timesince", "status") and
        /// the default comparer is case-sensitive, so they must be looked up exactly as written.
        /// </summary>
        public static readonly Dictionary<string, List<string>> Units = new Dictionary<string, List<string>>
        {
            ["Size"] = new List<string> { "totalitemsize", "totaldeleteditemsize", "databasesize", "availablenewmailboxspace" },
            ["Count"] = new List<string> { "itemcount", "deleteditemcount", "copyqueuelength", "replayqueuelength" },
            ["BoolYesOK"] = new List<string> { "mounted" },
            ["BoolYesWarning"] = new List<string> { "backupinprogress" },
            ["BoolNoOK"] = new List<string> { "activationsuspended" },
            ["BoolNoState"] = new List<string> { "circularloggingenabled" },
            ["timesince"] = new List<string> { "lastlogontime", "lastmodificationtime", "lastfullbackup", "lastincrementalbackup", "lastinspectedlogtime" },
            ["text"] = new List<string> { "activedatabasecopy", "contentindexerrormessage" },
            ["ActivationState"] = new List<string> { "activecopy" },
            ["contentindexstate"] = new List<string> { "contentindexstate" },
            ["status"] = new List<string> { "status" }
        };

        /// <summary>ContentIndexState of a database copy; any other text gives 2.</summary>
        public static readonly Dictionary<string, int> ContentIndexStates = new Dictionary<string, int>
        {
            ["Healthy"] = 0,
            ["Crawling"] = 1,
            ["Failed"] = 2,
            ["Seeding"] = 3,
            ["Suspended"] = 4,
            ["FailedAndSuspended"] = 5,
            ["Disabled"] = 6
        };

        /// <summary>Status of a database copy; any other text gives 16.</summary>
        public static readonly Dictionary<string, int> DbStates = new Dictionary<string, int>
        {
            ["Healthy"] = 0,
            ["Mounted"] = 1,
            ["Initializing"] = 2,
            ["Resynchronizing"] = 3,
            ["Seeding"] = 4,
            ["SeedingSource"] = 5,
            ["Mounting"] = 6,
            ["Dismounting"] = 7,
            ["Dismounted"] = 8,
            ["Suspended"] = 9,
            ["Failed"] = 10,
            ["FailedAndSuspended"] = 11,
            ["ServiceDown"] = 12,
            ["DisconnectedAndHealthy"] = 13,
            ["DisconnectedAndResynchronizing"] = 14,
            ["SinglePageRestore"] = 15
        };
    }
}
