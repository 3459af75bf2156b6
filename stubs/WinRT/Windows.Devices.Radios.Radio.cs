// Stands for the Windows Runtime's Windows.Devices.Radios.Radio: no Windows radio manager exists
// here, so no radio is listed.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.Devices.Radios
{
    public sealed partial class Radio
    {
        public RadioKind Kind { get; internal set; }
        public string Name { get; internal set; }
        public RadioState State { get; private set; }

        public event TypedEventHandler<Radio, object> StateChanged;

        public static IAsyncOperation<IReadOnlyList<Radio>> GetRadiosAsync()
        {
            return TaskAsyncOperation<IReadOnlyList<Radio>>.FromResult(new List<Radio>());
        }

        public IAsyncOperation<RadioAccessStatus> SetStateAsync(RadioState value)
        {
            if (State != value)
            {
                State = value;
                StateChanged?.Invoke(this, null);
            }
            return TaskAsyncOperation<RadioAccessStatus>.FromResult(RadioAccessStatus.Allowed);
        }
    }
}
