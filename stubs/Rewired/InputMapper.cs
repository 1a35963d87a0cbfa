// Stand-in for Rewired.InputMapper (Rewired input system, not available here): once started, listens each frame on
// the context map's controller for the next element pressed, puts it in the element map to replace (or a new one),
// then stops and raises InputMappedEvent; after options.timeout seconds (real time) it stops and raises TimedOutEvent.
using System;
using UnityEngine;

namespace Rewired {
    public class InputMapper {
        public Options options { get; } = new Options();
        public event Action<InputMappedEventData> InputMappedEvent;
        public event Action<EventData> TimedOutEvent;
        Context context;
        float startTime;

        public void Start(Context context) {
            this.context = context;
            startTime = Time.unscaledTime;
            if (!ReInput.mappers.Contains(this)) ReInput.mappers.Add(this);
        }

        public void Stop() => ReInput.mappers.Remove(this);

        internal void Update() {
            if (options.timeout > 0f && Time.unscaledTime - startTime >= options.timeout) {
                Stop();
                TimedOutEvent?.Invoke(new EventData());
                return;
            }
            ControllerMap map = context.controllerMap;
            Element pressed = Controller.all[(int)map.controllerType].elements.Find(e => e.Pressed()
                && !(options.ignoreMouseXAxis && e.axis == "Mouse X") && !(options.ignoreMouseYAxis && e.axis == "Mouse Y")
                && (options.allowKeyboardModifierKeyAsPrimary || e.key < KeyCode.RightShift || e.key > KeyCode.LeftAlt));
            if (pressed == null) return;

            ActionElementMap a = context.actionElementMapToReplace ?? map.Add(map.NextId(), context.actionId, pressed.name, Pole.Positive, 0);
            a.actionId = context.actionId;
            a.element = pressed;
            a.axisContribution = pressed.axis == null && context.actionRange == AxisRange.Negative ? Pole.Negative : Pole.Positive;
            a.half = pressed.axis == null ? 0 : Math.Sign(Input.GetAxisRaw(pressed.axis));
            Stop();
            InputMappedEvent?.Invoke(new InputMappedEventData());
        }

        public class Options {
            public float timeout;
            public bool ignoreMouseXAxis, ignoreMouseYAxis, allowKeyboardModifierKeyAsPrimary, allowKeyboardKeysWithModifiers;
            public ConflictResponse defaultActionWhenConflictFound;
        }

        public class Context {
            public int actionId;
            public ControllerMap controllerMap;
            public AxisRange actionRange;
            public ActionElementMap actionElementMapToReplace;
        }

        // Add keeps a conflicting mapping beside the new one: no conflict is looked for.
        public enum ConflictResponse { Add }

        public class EventData { }
        public class InputMappedEventData : EventData { }
    }
}
