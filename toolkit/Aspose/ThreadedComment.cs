/*
 * Exposes a library threaded comment through the XlInterface contract: its position and creation
 * time are read-only, and its notes are read-write.
 */
using System;
using XlInterface;

namespace Aspose
{
    public class ThreadedComment: IThreadedComment<Cells.ThreadedComment>
    {
        public ThreadedComment(Cells.ThreadedComment threadedComment)
        {
            Self = threadedComment;
        }
        public Cells.ThreadedComment Self { get; }
        public int Row => Self.Row;
        public int Column => Self.Column;
        public string Notes { get => Self.Notes; set => Self.Notes = value; }
        /// <summary>
        /// A new author wrapper is built on every read, so two reads give two distinct wrapper
        /// objects.
        /// </summary>
        public IThreadedCommentAuthor Author => new ThreadedCommentAuthor(Self.Author);
        public DateTime CreatedTime => Self.CreatedTime;
    }
}
