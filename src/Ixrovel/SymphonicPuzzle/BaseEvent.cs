namespace Ixrovel.SymphonicPuzzle
{
    /// <summary>
    /// An event named by an Events member, with optional data. GetName is the member's name.
    /// </summary>
    public class BaseEvent : IEvent
    {
        private readonly Events name;
        private readonly object data;

        public BaseEvent(Events name) : this(name, null)
        {
        }

        public BaseEvent(Events name, object data)
        {
            this.name = name;
            this.data = data;
        }

        public string GetName()
        {
            return name.ToString();
        }

        public object GetData()
        {
            return data;
        }
    }
}
