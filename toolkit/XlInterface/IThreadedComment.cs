using System;

namespace XlInterface
{
    /// <summary>Interface for Threaded Comments in Microsoft Excel.</summary>
    public interface IThreadedComment
    {
        /// <summary>Row that the comment is on. Will be 0-based.</summary>
        int Row { get; }

        /// <summary>Column that the comment is on. Will be 0-based.</summary>
        int Column { get; }

        /// <summary>The note content of the comment.</summary>
        string Notes { get; set; }

        /// <summary>Author of the comment.</summary>
        IThreadedCommentAuthor Author { get; }

        /// <summary>Created time of the comment.</summary>
        DateTime CreatedTime { get; }
    }

    /// <summary>Interface for a ThreadedComment author.</summary>
    public interface IThreadedCommentAuthor
    {
        /// <summary>Name of the author of the comments.</summary>
        string Name { get; set; }

        /// <summary>Id of the comment author.</summary>
        string UserId { get; set; }

        /// <summary>If comment is AD or no-AD based. Office 365 will generally be "AD".</summary>
        string ProviderId { get; set; }
    }

    /// <inheritdoc />
    public interface IThreadedCommentAuthor<TThreadedCommentAuthor> : IThreadedCommentAuthor
    {
        /// <summary>
        /// Typed access to this author as TThreadedCommentAuthor. Name, UserId and ProviderId are
        /// all settable strings.
        /// </summary>
        TThreadedCommentAuthor Self { get; }
    }

    /// <inheritdoc />
    public interface IThreadedComment<TThreadedComment> : IThreadedComment
    {
        /// <summary>
        /// Typed access to this comment as TThreadedComment. Row and Column are 0-based, so a
        /// comment on cell B3 has Row 2 and Column 1.
        /// </summary>
        TThreadedComment Self { get; }
    }
}
