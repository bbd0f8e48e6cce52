/*
 * Defines the Entity Framework code-first model for the scheduler database. Context exposes one
 * set per table, and the entity classes use attributes to set keys, lengths and required columns.
 * Messaging data nests as MessageBatch, then MessageItem, then MessageContent, and
 * MessageBatchContent holds files shared by every item of a batch. Scheduling data hangs
 * TaskParam, TaskEvent, PlannedTask and QueuedTask off Task. The messaging code opens contexts
 * through ContextWrapper.NewContext, which refuses to build one until configuration is complete.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Data.Entity.Core;

namespace Pegasus.Scheduler.EF
{
    public class Context : DbContext
    {
        /// <summary>
        /// Lets a caller name the database directly, which bypasses the configuration check made by
        /// ContextWrapper.NewContext.
        /// </summary>
        public Context(string connectionString) : base(connectionString) { }
        /// <summary>
        /// Takes the connection string from ConfigurationManager but does not check that
        /// configuration has been completed; that check lives only in ContextWrapper.
        /// </summary>
        public Context() : base(ConfigurationManager.DBConnectionString) { }
        public DbSet<Setting> Settings { get; set; }
        public DbSet<MessageBatch> MessageBatches { get; set; }
        public DbSet<MessageBatchContent> MessageBatchContents { get; set; }
        public DbSet<MessageItem> MessageItems { get; set; }
        public DbSet<MessageContent> MessageContents { get; set; }
        public DbSet<Task> Tasks { get; set; }
        public DbSet<TaskParam> TaskParams { get; set; }
        public DbSet<TaskEvent> TaskEvents { get; set; }
        public DbSet<QueuedTask> QueuedTasks { get; set; }
        public DbSet<PlannedTask> PlannedTasks { get; set; }
        public DbSet<AuthToken> AuthTokens { get; set; }
    }

    public static class ContextWrapper
    {
        /// <summary>
        /// Throws a plain Exception instead of returning null when configuration is incomplete.
        /// Every caller owns the returned context and must dispose it, as the messaging code does
        /// with using.
        /// </summary>
        internal static Context NewContext()
        {
            if (ConfigurationManager.Configured())
            {
                return new Context();
            }
            else
            {
                throw new Exception("Scheduler is not yet configured.");
            }
        }
    }

    public class AuthToken
    {
        /// <summary>
        /// Identity-generated key; the database assigns the value on insert, and
        /// ScaffoldColumn(false) hides it from scaffolded UI.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 AuthTokenId { get; set; }
        [MaxLength(64)]
        public string Identity { get; set; }
        [MaxLength(64)]
        public string Usage { get; set; }
        [Required]
        public bool Sandbox { get; set; }
        [MaxLength(256)]
        public string AccessToken { get; set; }
        [MaxLength(256)]
        public string RefreshToken { get; set; }
        /// <summary>
        /// ExpiresIn is a plain integer kept beside IssuedAt and RefreshedAt, so any expiry moment
        /// has to be computed from those fields rather than read from a column.
        /// </summary>
        [Required]
        public int ExpiresIn { get; set; }
        [Required]
        public DateTime IssuedAt { get; set; }
        [Required]
        public DateTime RefreshedAt { get; set; }
        [MaxLength(64)]
        public string TokenType { get; set; }
        [MaxLength(256)]
        public string Scope { get; set; }
    }

    /// <summary>
    /// Holds a file that is attached to every item in a batch. BackgroundMessenger turns each row
    /// into an SMTPAttach named by Name, once per batch.
    /// </summary>
    public class MessageBatchContent
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 MessageBatchContentId { get; set; }
        [DataType("varbinary(max)")]
        public byte[] Content { get; set; }
        [MaxLength(64)]
        public string Name { get; set; }
        /// <summary>
        /// The required navigation makes the batch foreign key non-nullable, so a content row
        /// cannot be saved without its batch.
        /// </summary>
        [Required]
        public MessageBatch MessageBatch { get; set; }
    }

    /// <summary>
    /// Holds per-message content. Usage "B" marks the body, which SendOneItem decodes as UTF-8, and
    /// Usage "A" marks an attachment; an item with no "B" row fails when sent.
    /// </summary>
    public class MessageContent
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 MessageContentId { get; set; }
        [MaxLength(1)]
        public string Usage { get; set; }
        [MaxLength(8)]
        public string CurrentFormat { get; set; }
        /// <summary>
        /// When DesiredFormat is "file", Content holds UTF-8 text. The sender drops its first five
        /// characters and reads the rest as a disk path.
        /// </summary>
        [MaxLength(8)]
        public string DesiredFormat { get; set; }
        [DataType("varbinary(max)")]
        public byte[] Content { get; set; }
        [MaxLength(64)]
        public string Name { get; set; }
        /// <summary>
        /// This is applied only to attachments whose path or Name ends in ".pdf". Before use, the
        /// value is passed through BackgroundMessenger.DeCrypt as pairs of hex digits.
        /// </summary>
        [MaxLength(64)]
        public string Password { get; set; }
        [MaxLength(255)]
        public string SaveAs { get; set; }
        [MaxLength(1)]
        public string Status { get; set; }
        public string StatusText { get; set; }

        [Required]
        public MessageItem MessageItem { get; set; }
    }

    /// <summary>
    /// Groups messages that share a sender, transport, priority and common attachments. Transport,
    /// Priority and Status are single-letter codes.
    /// </summary>
    public class MessageBatch
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 MessageBatchId { get; set; }
        [MaxLength(64)]
        public string Origin { get; set; }
        public string SenderAddress { get; set; }
        public string SenderDisplay { get; set; }
        [MaxLength(1)]
        public string Transport { get; set; }
        /// <summary>
        /// Transport_SMTP maps "L" to low and "H" to high priority; any other value, including
        /// null, sends at normal priority.
        /// </summary>
        [MaxLength(1)]
        public string Priority { get; set; }
        [MaxLength(1)]
        public string Status { get; set; }
        [DataType(DataType.Date)]
        public DateTime? LastSent { get; set; }
        [DataType(DataType.Date)]
        public DateTime? CreatedDate { get; set; }
        [DataType(DataType.Date)]
        public DateTime? ExpiryDate { get; set; }
        /// <summary>
        /// These are per-status counters. After each sending pass, BackgroundMessenger calls
        /// MessagesManager.RecalcMessageBatch for every batch it touched.
        /// </summary>
        public Int32 TransformCount { get; set; }
        public Int32 ReadyCount { get; set; }
        public Int32 PassedCount { get; set; }
        public Int32 FailedCount { get; set; }
        public Int32 CancelledCount { get; set; }
        public virtual ICollection<MessageItem> MessageItems { get; set; }
        public virtual ICollection<MessageBatchContent> MessageBatchContents { get; set; }
    }

    /// <summary>
    /// Holds one outgoing email. The sender picks it up only while Status is "R", HoldOther is null
    /// and HoldUntil is earlier than now. Sending sets Status to "P" on success or "F" on failure.
    /// </summary>
    public class MessageItem
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 MessageItemId { get; set; }

        [MaxLength(64)]
        public string Reference { get; set; }
        /// <summary>
        /// The recipient lists may be separated by ';' or ','. Transport_SMTP turns semicolons into
        /// commas before adding them.
        /// </summary>
        public string RecipientsTo { get; set; }
        public string RecipientsCC { get; set; }
        public string Subject { get; set; }
        /// <summary>
        /// This is non-nullable, so every item carries a hold time. The send query compares it with
        /// DateTime.Now, so the time of day matters, not only the date.
        /// </summary>
        [DataType(DataType.Date)]
        public DateTime HoldUntil { get; set; }
        public string HoldOther { get; set; }
        [DataType(DataType.Date)]
        public DateTime? LastUpdate { get; set; }
        [MaxLength(1)]
        public string Status { get; set; }
        public string StatusText { get; set; }
        public virtual ICollection<MessageContent> MessageContents { get; set; }
        [Required]
        public MessageBatch MessageBatch { get; set; }
    }

    //======================================
    //------------------
    // Scheduler section
    //------------------
    public class PlannedTask
    {
        /// <summary>
        /// A schedule entry for a Task, grouped by Band. The required virtual Task navigation makes
        /// the task link mandatory and lazily loaded.
        /// </summary>
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 PlannedTaskId { get; set; }
        [MaxLength(30)]
        public string Band { get; set; }
        public string Schedule { get; set; }
        public bool Enabled { get; set; }
        [Required]
        public virtual Task Task { get; set; }
    }

    /// <summary>
    /// Central scheduling entity. Params, events and planned or queued entries all reference it
    /// through required navigations.
    /// </summary>
    public class Task
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 TaskId { get; set; }
        [Required, MaxLength(64)]
        public string Name { get; set; }
        public string Description { get; set; }
        [MaxLength(64)]
        public string Owner { get; set; }
        [MaxLength(64)]
        public string Type { get; set; }
        [MaxLength(16)]
        public string ScheduleMode { get; set; }
        [MaxLength(128)]
        public string ScheduleDays { get; set; }
        [MaxLength(8)]
        public string ScheduleTime { get; set; }
        public bool Enabled { get; set; }
        public virtual ICollection<TaskParam> TaskParams { get; set; }
        public virtual ICollection<TaskEvent> TaskEvents { get; set; }
    }

    public class TaskParam
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 TaskParamId { get; set; }
        [Required, MaxLength(64)]
        public string Name { get; set; }
        public string Value { get; set; }
        [Required]
        public virtual Task Task { get; set; }
    }

    /// <summary>
    /// Records one run of a task: when it ran, a short Results code of up to 16 characters and
    /// free-text Report output.
    /// </summary>
    public class TaskEvent
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 TaskEventId { get; set; }
        public DateTime When { get; set; }
        [MaxLength(16)]
        public string Results { get; set; }
        public string Report { get; set; }
        [Required]
        public virtual Task Task { get; set; }
    }

    public class QueuedTask
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 QueuedTaskId { get; set; }
        [MaxLength(30)]
        public string Band { get; set; }
        /// <summary>
        /// Sequence is required, so each queued entry must carry an explicit position within its
        /// Band.
        /// </summary>
        [Required]
        public Int32 Sequence { get; set; }
        public bool Enabled { get; set; }
        [Required]
        public virtual Task Task { get; set; }
    }

    /// <summary>
    /// A group/item/value triple in which Group and Item are mandatory and Value may be null.
    /// </summary>
    public class Setting
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity), ScaffoldColumn(false)]
        public Int32 Id { get; set; }
        [Required]
        public string Group { get; set; }
        [Required]
        public string Item { get; set; }
        public string Value { get; set; }
    }
}
