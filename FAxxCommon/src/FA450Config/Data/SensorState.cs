/*
 * Holds a named on/off status flag for binding, derived from a device status word by testing it
 * against a bit mask. Only State raises change notifications.
 */
using MvvmFoundation.Wpf;

namespace FA450Config.Data
{
	public class SensorState : ObservableObject
	{
		private string _Name;
		private bool _State;
        private uint _StateMask;

		public SensorState()
		{
		}

		public SensorState(string name, bool state, uint mask)
		{
			_Name = name;
			_State = state;
            StateMask = mask;
		}

		public string Name
		{
			get { return _Name; }
			set { _Name = value; }
		}

		public bool State
		{
			get { return _State; }
			set
			{
				_State = value;
				RaisePropertyChanged("State");
			}
		}

        public uint StateMask
        {
            get => _StateMask;
            set { _StateMask = value; }

        }

        /// <summary>
        /// State becomes false when any masked bit is set in state, and true otherwise. For
        /// example, mask 0x02 with state 0x03 gives false. A zero mask always gives true.
        /// </summary>
        public bool SetState(uint state)
        {
            if ((state & _StateMask) > 0)
                State = false;
            else
                State = true;

            return _State;
        }
    }
}
