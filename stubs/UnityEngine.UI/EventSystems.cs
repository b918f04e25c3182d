// Stand-in for the Unity engine's event system (UnityEngine.EventSystems): only the current instance's drag threshold.
namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour
    {
        private static EventSystem myCurrent;

        // Never null: a plain instance is made on first use.
        public static EventSystem current
        {
            get
            {
                if ((object)myCurrent == null)
                {
                    myCurrent = new EventSystem();
                }
                return myCurrent;
            }
            set { myCurrent = value; }
        }

        public int pixelDragThreshold = 10;
    }
}
