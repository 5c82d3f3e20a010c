/*
 * Plain data holder for a recipient: a numeric ID, a label and a value.
 */
namespace LanleTo.Core.Data
{
    public class MessageRecipient
    {
        public int ID;
        public string Label;
        public string Value;
    }
}
