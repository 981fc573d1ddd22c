/*
 * Holds a start/end range with an encoding name, where the pair -1/-1 marks the empty selection.
 */
using System;
using System.Text;

namespace Model.Data
{
    public class Selection
    {
        private long start_;
        private long end_;
        private String encoding_;

        public Selection() : this(-1, -1) { }
        public Selection(Int64 start, Int64 end)
        {
            this.start_ = start;
            this.end_ = end;
            // New selections default to the "ASCII" encoding.
            encoding_ = "ASCII";
        }

        public long Start
        {
            set { this.start_ = value; }
            get { return this.start_; }
        }
        public long End
        {
            set { this.end_ = value; }
            get { return this.end_; }
        }
        public String Encoding
        {
            set { this.encoding_ = value; }
            get { return this.encoding_; }
        }
        public Boolean IsEmpty
        {
            // Builds a new -1/-1 selection and compares against it, so any range with both ends at
            // -1 counts as empty whatever its encoding.
            get { return this.Equals(Selection.Empty); }
        }

        public static Selection Empty
        {
            get { return new Selection(); }
        }

        public override bool Equals(object obj)
        {
            // Requires the exact Selection type, so a subclass instance never equals a Selection.
            // Encoding is not compared.
            if (obj == null || obj.GetType() != typeof(Selection))
                return false;

            Selection s = (Selection)obj;
            return (this.End == s.End) && (this.Start == s.Start);
        }

        public override int GetHashCode()
        {
            // Equal selections have equal start and end values, so they get equal hashes; for
            // example, start 5 and end 10 give 5 + 10 = 15.
            return this.end_.GetHashCode() + this.start_.GetHashCode();
        }
    }
}
