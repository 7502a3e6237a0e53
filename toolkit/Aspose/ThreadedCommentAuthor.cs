/*
 * Exposes a library threaded-comment author through the XlInterface contract, passing reads and
 * writes of name, user id and provider id straight through.
 */
using XlInterface;

namespace Aspose
{
    public class ThreadedCommentAuthor: IThreadedCommentAuthor<Cells.ThreadedCommentAuthor>
    {
        public ThreadedCommentAuthor(Cells.ThreadedCommentAuthor threadedCommentAuthor)
        {
            Self = threadedCommentAuthor;
        }
        public Cells.ThreadedCommentAuthor Self { get; }

        public string Name { get => Self.Name; set => Self.Name = value; }
        
        public string UserId { get => Self.UserId; set => Self.UserId = value; }

        public string ProviderId { get => Self.ProviderId; set => Self.ProviderId = value; }
    }
}
