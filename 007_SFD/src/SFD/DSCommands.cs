/*
 * Carries messages both ways between the game and the DS. DSCommand subclasses go from the DS to
 * the game, and DSInfoNotification subclasses go from the game to the DS. A sender builds one
 * instance and calls Execute or Notify once; a second call on the same instance throws. Commands
 * reach CommandEvent subscribers on a thread-pool task, while notifications reach
 * NotificationEvent subscribers on the caller's thread before Notify returns. Notifications that
 * implement ILogMessage write a text line and a colour into a DSLogMessage.
 */
using System;
using System.Linq;
using System.Net.Sockets;

using Lidgren.Network;

using NetMessage = SFD.NetMessage;
using System.Drawing;

namespace SFD
{
	///<summary>
	///Used to send commands to the Game from the DS
	///</summary>
	public class DSCommand : EventArgs
	{
		/// <summary>
		/// Static, so every subscriber sees every command from any instance, and subscribers tell
		/// commands apart by their runtime type.
		/// </summary>
		public static event DSCommandEvent CommandEvent;

		/// <summary>
		/// Does nothing when no handler is subscribed, so a command raised before any subscriber
		/// exists is dropped.
		/// </summary>
		private static void SendCommand(DSCommand eventCommand)
		{
			if(CommandEvent != null)
			{
				CommandEvent(eventCommand);
			}
		}	

		/// <summary>
		/// Set by the first Execute so that each instance is raised at most once.
		/// </summary>
		private bool mbSendCommandDone;

		public DSCommand()
		{
			mbSendCommandDone = false;
		}

		public void Execute()
		{
			// A repeat call throws here, before any task is started.
			if(mbSendCommandDone)
			{
				throw new NotSupportedException("SendCommand can only be called once per DSGameServerCommand");
			}
			mbSendCommandDone = true;

			// Subscribers run on a thread-pool task, so Execute returns before they finish, and an
			// exception they throw stays inside the task instead of reaching the caller.
			System.Threading.Tasks.Task.Factory.StartNew(() => { SendCommand(this); });
		}

		/// <summary>
		/// Same as calling Execute on the instance, including the throw on a second call.
		/// </summary>
		public static void Execute(DSCommand eventCommand)
		{
			eventCommand.Execute();
		}
	
		public class TogglePreview : DSCommand
		{
			public bool Show;
			public TogglePreview(bool show) { Show = show;}
		}

		public class ToggleServerState : DSCommand
		{
			/// <summary>
			/// Start and Stop are the only values DSCommandHandler acts on; any other value is
			/// ignored there.
			/// </summary>
			public enum StateValue
			{
				Start = 1,
				Stop = 2,
			}

			public StateValue State;
			public ToggleServerState(StateValue state) { State = state; }
		}
        public class ChangeGameSlot : DSCommand
        {
            public NetMessage.GameInfo.GameSlotChange.Data Data;
            public ChangeGameSlot(NetMessage.GameInfo.GameSlotChange.Data data)
            {
                Data = data;
            }
        }
		public class ChatMessage : DSCommand
		{
			public string Message;
			public ChatMessage(string msg) { Message = msg; }
		}
	}

	/// <summary>
	/// Holder that an ILogMessage fills in; it starts as an empty message in black.
	/// </summary>
	public class DSLogMessage
	{
		public string Message;
		public Color Color;

		public DSLogMessage()
		{
			Message = "";
			Color = Color.Black;
		}
		/// <summary>
		/// Black is the colour used when none is given.
		/// </summary>
		public void Set(string msg)
		{
			Set(msg, Color.Black);
		}
		public void Set(string msg, Color color)
		{
			Message = msg;
			Color = color;
		}
	}

	///<summary>
	///Used to notify the DS 
	///</summary>
	public class DSInfoNotification : EventArgs
	{
		public static event DSInfoNotificationEvent NotificationEvent;
		/// <summary>
		/// Does nothing when no handler is subscribed, so the notification is dropped.
		/// </summary>
		private static void SendNotification(DSInfoNotification eventInfo)
		{
			if (NotificationEvent != null)
			{
				NotificationEvent(eventInfo);
			}
		}	

		private bool mbNotifyDone;

		public DSInfoNotification()
		{
			mbNotifyDone = false;
		}

		public void Notify()
		{
			if (mbNotifyDone)
			{
				throw new NotSupportedException("NotifyDSForm can only be called once per DSInfoNotification");
			}
			mbNotifyDone = true;

			// Unlike DSCommand.Execute, subscribers run synchronously here on the calling thread,
			// and Notify returns only after they finish.
			SendNotification(this);
		}

		public static void Notify(DSInfoNotification eventInfo)
		{
			eventInfo.Notify();
		}


		public class ServerStarted : DSInfoNotification, ILogMessage
		{
			public ServerStarted() {;}
			public void Log(DSLogMessage log)
			{
				log.Set("Server started", Color.DarkGreen);
			}
		}
		public class ServerStartFailed : DSInfoNotification, ILogMessage
		{
			public string ErrorMessage;
			public ServerStartFailed(string errorMsg) { ErrorMessage = errorMsg; }
			public void Log(DSLogMessage log)
			{
				log.Set("Failed to start server: " + ErrorMessage, Color.Red);
			}
		}
		public class ServerShutdown : DSInfoNotification, ILogMessage
		{
		  	public ServerShutdown() {;}
			public void Log(DSLogMessage log)
			{
				log.Set("Server shutdown", Color.Red);
			}
		}

		public class MapChanged : DSInfoNotification
		{
			public MapChanged() {;}
		}
		
		public class GameSlotUpdated : DSInfoNotification
		{
			public GameSlot GameSlot;
			public GameSlotUpdated(GameSlot gameSlot) { this.GameSlot = gameSlot; }
		}
		public class UserDisconnected : DSInfoNotification
		{
			public int UserIdentifier;
			public int LocalUserIndex;
			public UserDisconnected(int userIdentifier, int localUserIndex) { UserIdentifier = userIdentifier; LocalUserIndex = localUserIndex;}
		}
		public class UserJoined : DSInfoNotification
		{
			public int UserIdentifier;
			public int LocalUserIndex;
			public UserJoined(int userIdentifier, int localUserIndex) { UserIdentifier = userIdentifier; LocalUserIndex = localUserIndex; }
		}

		public class Ban : DSInfoNotification, ILogMessage
		{
			public string IP;
			public string Comment;
			public Ban(string ip, string comment) { IP = ip; Comment = comment; }
			public void Log(DSLogMessage log)
			{
				// With IP x and Comment y the text becomes "(x) y banned".
				log.Set(string.Format("({0}) {1} banned", IP, Comment), Color.Blue);
			}
		}
		public class BanRemoved : DSInfoNotification
		{
			public string IP;
			public BanRemoved(string ip) { IP = ip; }
		}
		public class Kick : DSInfoNotification, ILogMessage
		{
			public string IP;
			public string Comment;
			/// <summary>
			/// Kept on the notification only; the log line does not include it.
			/// </summary>
			public DateTime ExpireTime;
			public Kick(string ip, string comment, DateTime expire) { IP = ip; Comment = comment; ExpireTime = expire; }
			public void Log(DSLogMessage log)
			{
				log.Set(string.Format("({0}) {1} kicked", IP, Comment), Color.Blue);
			}
		}
		public class KickRemoved : DSInfoNotification
		{
			public string IP;
			public KickRemoved(string ip) { IP = ip; }
		}

		public class PreviewToggled : DSInfoNotification, ILogMessage
		{
			public bool Shown;
			public PreviewToggled(bool shown) { Shown = shown; }
			public void Log(DSLogMessage log)
			{
				log.Set("Preview " + (Shown ? "shown" : "hidden"), Color.Magenta);
			}
		}

		public class LoadingText : DSInfoNotification
		{
			public string Text;
			public bool Active;
			public LoadingText(string loadingText, bool active) { Text = loadingText; Active = active; }
		}

		public class HostOptionsUpdated : DSInfoNotification, ILogMessage
		{
			public HostOptionsUpdated() {;}
			public void Log(DSLogMessage log)
			{
				log.Set("Host options updated", Color.ForestGreen);
			}
		}
		public class LoadingStart : DSInfoNotification, ILogMessage
		{
			public LoadingStart() {;}
			public void Log(DSLogMessage log)
			{
				log.Set("Loading started", Color.Blue);
			}
		}

		public class LoadingDone : DSInfoNotification, ILogMessage
		{
			public LoadingDone() {;}
			public void Log(DSLogMessage log)
			{
				log.Set("Loading completed", Color.Blue);
			}
		}

		public class ChatMessage : DSInfoNotification
		{
			public string Message;
			public Color Color;
			public int SenderUserIdentifier;
			/// <summary>
			/// Without a colour argument the message is black, matching the DSLogMessage default.
			/// </summary>
			public ChatMessage(int senderUserIdentifier, string msg) : base() 
			{ 
				SenderUserIdentifier = senderUserIdentifier; 
				Message = msg; 
				Color = Color.Black;
			}
			public ChatMessage(int senderUserIdentifier, string msg, Color color)
				: base()
			{
                SenderUserIdentifier = senderUserIdentifier;
				Message = msg;
				Color = color;
			}
		}

		public class MapsLoadingDone : DSInfoNotification
		{
			public MapsLoadingDone() {;}
		}

		public class MessageLog : DSInfoNotification, ILogMessage
		{
			public string Message;
			public Color Color;
			public MessageLog(string msg) { Message = msg; Color = Color.Black; }
			public MessageLog(string msg, Color color) { Message = msg; Color = color; }

			public void Log(DSLogMessage log)
			{
				// A null or empty message leaves the log untouched, so the caller keeps whatever
				// text and colour it already held.
				if(!string.IsNullOrEmpty(Message))
				{
					log.Set(Message, Color);
				}
			}
		}
	}
}
