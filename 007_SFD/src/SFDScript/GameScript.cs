/*
 * Runs one elevator in a map. On startup it builds an ElevatorHandler for prefix "EleA" with
 * floors A, B and C, starting at A, then passes button trigger events and arrival events to it
 * using each object's custom ID. The handler finds the floor buttons, path joints, up and down
 * buttons and the attachment joint through IDs made from the prefix and floor letter, such as
 * "EleA_BtnFloor_B", "EleA_PathJoint_B" and "EleA_EleJoint". It saves the joint's first motor
 * speed and tracks the current floor letter. A press points the current floor's path joint at the
 * target floor's joint, restores the speed and disables every button; arrival stops the motor,
 * plays a sound and enables the buttons again.
 */
using System.Collections.Generic;
using SFDGameScriptInterface;
using System.Windows.Forms;

namespace SFDScript
{
    public class GameScript : GameScriptInterface
    {
        public GameScript(IGame game) : base(game) { }

        /// <summary>
        /// Stays null until OnStartup runs, and both event handlers use it without a check, so
        /// OnStartup must come first.
        /// </summary>
        ElevatorHandler m_elevatorA;

        public void OnStartup(TriggerArgs args)
        {
            m_elevatorA = new ElevatorHandler(GameScriptInterface.Game,"EleA",new string[]{"A","B","C"},"A");
        }
        public void ElevatorButtonPress(TriggerArgs args)
        {
            // The caller's custom ID must equal a stored button ID; any other ID makes
            // ButtonPressed do nothing.
            if (args.Caller != null && args.Caller is IObject)
            {
                IObject obj = (IObject)args.Caller;
                m_elevatorA.ButtonPressed(obj.CustomId);
            }
        }
        public void ElevatorArrived(TriggerArgs args)
        {
            // This handler reads Sender rather than Caller, and its custom ID must be a path joint
            // ID such as "EleA_PathJoint_C".
            if (args.Sender != null && args.Sender is IObject)
            {
                IObject obj = (IObject)args.Sender;
                m_elevatorA.ElevatorArrived(obj.CustomId);
            }
        }

        private class ElevatorHandler
        {
            IGame Game;

            IObjectElevatorAttachmentJoint ElevatorAttachmentJoint;
            IObjectTrigger ElevatorButtonUp;
            IObjectTrigger ElevatorButtonDown;
            /// <summary>
            /// Read once from the joint in the constructor and set again on each press, because
            /// ElevatorArrived sets the speed to zero.
            /// </summary>
            float ElevatorMotorSpeed;
            /// <summary>
            /// Kept in the order of the letters array; Up moves to the next index and Down to the
            /// previous one.
            /// </summary>
            List<ElevatorFloor> ElevatorFloors;
            /// <summary>
            /// Stays empty until the first successful ElevatorArrived. While it is empty,
            /// ButtonPressed finds no current floor and does nothing.
            /// </summary>
            string ElevatorCurrentFloorLetter = "";

            public ElevatorHandler(IGame game, string elevatorPrefix, string[] elevatorFloorLetters, string startingFloorLetter)
            {
                Game = game;

                //Set up the floors
                ElevatorFloors = new List<ElevatorFloor>();
                // With no letters there are no floors, so every press and arrival lookup fails.
                if (elevatorFloorLetters != null)
                {
                    foreach (string floorLetter in elevatorFloorLetters)
                    {
                        IObject[] buttonObjs = Game.GetObjectsByCustomId(string.Format("{0}_BtnFloor_{1}", elevatorPrefix, floorLetter));
                        IObject[] elevatorPathJointObjs = Game.GetObjectsByCustomId(string.Format("{0}_PathJoint_{1}", elevatorPrefix, floorLetter));
                        ElevatorFloor floor = new ElevatorFloor();
                        floor.FloorLetter = floorLetter;
                        // Only the first match is used. A floor with no matching object, or one of
                        // the wrong type, keeps a null button.
                        floor.FloorButton = buttonObjs.Length >= 1 && ((buttonObjs[0] is IObjectTrigger)) ? (IObjectTrigger)buttonObjs[0] : null;
                        floor.ElevatorPathJoint = elevatorPathJointObjs.Length >= 1 && ((elevatorPathJointObjs[0] is IObjectElevatorPathJoint)) ? (IObjectElevatorPathJoint)elevatorPathJointObjs[0] : null;
                        ElevatorFloors.Add(floor);
                    }
                }

                IObject[] elevatorAttachmentJointObject = Game.GetObjectsByCustomId(string.Format("{0}_EleJoint", elevatorPrefix));
                // Exactly one match is required. With zero or several, the joint stays null and
                // ButtonPressed and ElevatorArrived return at once.
                if (elevatorAttachmentJointObject.Length == 1 && elevatorAttachmentJointObject[0] is IObjectElevatorAttachmentJoint)
                {
                    ElevatorAttachmentJoint = (IObjectElevatorAttachmentJoint)elevatorAttachmentJointObject[0];
                    ElevatorMotorSpeed = ElevatorAttachmentJoint.GetMotorSpeed();
                }
                else
                {
                    Game.WriteToConsole(string.Format("Can't find ElevatorAttachmentJoint '{0}_EleJoint'", elevatorPrefix));
                }

                //Set up the buttons for the platform
                IObject[] buttonUpObjs = Game.GetObjectsByCustomId(string.Format("{0}_BtnUp", elevatorPrefix));
                IObject[] buttonDownObjs = Game.GetObjectsByCustomId(string.Format("{0}_BtnDown", elevatorPrefix));
                ElevatorButtonUp = buttonUpObjs.Length >= 1 && ((buttonUpObjs[0] is IObjectTrigger)) ? (IObjectTrigger)buttonUpObjs[0] : null;
                ElevatorButtonDown = buttonDownObjs.Length >= 1 && ((buttonDownObjs[0] is IObjectTrigger)) ? (IObjectTrigger)buttonDownObjs[0] : null;

                Game.WriteToConsole("Elevator Initialized");

                // Sets up the starting floor as though the elevator had just arrived: it stores
                // the letter, stops the motor, enables the buttons and plays the sound. If the
                // joint was not found, this returns early and the current letter stays empty.
                ElevatorArrived(string.Format("{0}_PathJoint_{1}", elevatorPrefix, startingFloorLetter));
            }

            public void ButtonPressed(string btnPressedId)
            {
                if (ElevatorAttachmentJoint == null) return;

                ElevatorFloor targetElevatorFloor = GetElevatorFloorByButtonId(btnPressedId);

                // A press for the floor the elevator is already on is ignored, as is one for a
                // floor without a path joint.
                if (targetElevatorFloor != null
                    && ElevatorCurrentFloorLetter != targetElevatorFloor.FloorLetter
                    && targetElevatorFloor.ElevatorPathJoint != null)
                {
                    ElevatorFloor currentElevatorFloor = GetElevatorFloorByFloorLetter(ElevatorCurrentFloorLetter);
                    if (currentElevatorFloor != null && currentElevatorFloor.ElevatorPathJoint != null && targetElevatorFloor.ElevatorPathJoint != null)
                    {
                        // Points the path from the current floor's joint to the target floor's
                        // joint, for example from A to C.
                        currentElevatorFloor.ElevatorPathJoint.SetNextPathJoint(targetElevatorFloor.ElevatorPathJoint);

                        //The ElevatorAttachmentJoint will, the next time it travels to the next PathJoint
                        //connect to the new ElevatorPathJoint, and set the next ElevatorPathJoint of the old ElevatorPathJoint
                        //to the new ElevatorPathJoint. The speed will thus be retained.
                        ElevatorAttachmentJoint.SetElevatorPathJoint(currentElevatorFloor.ElevatorPathJoint);
                        // Restores the speed that ElevatorArrived set to zero.
                        ElevatorAttachmentJoint.SetMotorSpeed(ElevatorMotorSpeed);
                        // Buttons stay disabled until ElevatorArrived enables them again.
                        this.ButtonsSetEnabled(false);
                    }
                }
            }
            public void ElevatorArrived(string floorPathJointId)
            {
                if (ElevatorAttachmentJoint == null) return;

                // An unknown ID is only logged, so the motor keeps its speed and the buttons stay
                // disabled.
                ElevatorFloor elevatorFloor = GetElevatorFloorByPathJointId(floorPathJointId);
                if (elevatorFloor != null)
                {
                    this.ElevatorCurrentFloorLetter = elevatorFloor.FloorLetter;
                    ElevatorAttachmentJoint.SetMotorSpeed(0f);
                    // The joint is cast to IObject to get its position; the sound plays there.
                    Game.PlaySound("ElevatorDing", ((IObject)ElevatorAttachmentJoint).GetWorldPosition(), 1f);
                    this.ButtonsSetEnabled(true);
                }
                else
                {
                    Game.WriteToConsole(string.Format("ElevatorArrived ({0}) - PathJointNotFound", floorPathJointId));
                }
            }

            /// <summary>
            /// Covers floor buttons and both platform buttons, skipping any that were not found.
            /// </summary>
            public void ButtonsSetEnabled(bool value)
            {
                for (int i = 0; i < ElevatorFloors.Count; i++)
                {
                    if (ElevatorFloors[i].FloorButton != null)
                    {
                        ElevatorFloors[i].FloorButton.SetEnabled(value);
                    }
                }
                if (ElevatorButtonUp != null)
                {
                    ElevatorButtonUp.SetEnabled(value);
                }
                if (ElevatorButtonDown != null)
                {
                    ElevatorButtonDown.SetEnabled(value);
                }
            }
            /// <summary>
            /// Linear search; returns the first floor whose path joint has this custom ID.
            /// </summary>
            public ElevatorFloor GetElevatorFloorByPathJointId(string floorPathJointId)
            {
                for (int i = 0; i < ElevatorFloors.Count; i++)
                {
                    if (ElevatorFloors[i].ElevatorPathJoint != null
                        && ElevatorFloors[i].ElevatorPathJoint.CustomId == floorPathJointId)
                    {
                        return ElevatorFloors[i];
                    }
                }
                return null;
            }
            /// <summary>
            /// Floor buttons are checked first, so an ID that matches both a floor button and a
            /// platform button acts as the floor button. With floors A, B, C and current floor B,
            /// Down gives A and Up gives C. At C, Up gives null; at A, Down gives null.
            /// </summary>
            public ElevatorFloor GetElevatorFloorByButtonId(string buttonId)
            {
                for (int i = 0; i < ElevatorFloors.Count; i++)
                {
                    if (ElevatorFloors[i].FloorButton != null
                        && ElevatorFloors[i].FloorButton.CustomId == buttonId)
                    {
                        return ElevatorFloors[i];
                    }
                }

                //Check the up/down buttons if no floor buttons are set
                if (ElevatorButtonDown != null && ElevatorButtonDown.CustomId == buttonId)
                {
                    // Starts at 1 so that the first floor has no previous floor and the result is
                    // null.
                    for (int i = 1; i < ElevatorFloors.Count; i++)
                    {
                        if (ElevatorFloors[i].FloorLetter == ElevatorCurrentFloorLetter)
                        {
                            return ElevatorFloors[i - 1];
                        }
                    }
                }
                if (ElevatorButtonUp != null && ElevatorButtonUp.CustomId == buttonId)
                {
                    // Stops one before the end so that the last floor has no next floor.
                    for (int i = 0; i < ElevatorFloors.Count - 1; i++)
                    {
                        if (ElevatorFloors[i].FloorLetter == ElevatorCurrentFloorLetter)
                        {
                            return ElevatorFloors[i + 1];
                        }
                    }
                }
                return null;
            }

            /// <summary>
            /// An empty letter, as before the first arrival, matches no floor unless a floor letter
            /// is itself empty.
            /// </summary>
            public ElevatorFloor GetElevatorFloorByFloorLetter(string floorLetter)
            {
                for (int i = 0; i < ElevatorFloors.Count; i++)
                {
                    if (ElevatorFloors[i].FloorLetter == floorLetter)
                    {
                        return ElevatorFloors[i];
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// References stay null when the map has no matching object for this floor.
        /// </summary>
        class ElevatorFloor
        {
            public string FloorLetter = "";
            public IObjectTrigger FloorButton = null;
            public IObjectElevatorPathJoint ElevatorPathJoint = null;
        }
    }
}
