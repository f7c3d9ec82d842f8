/*
 * Turns DS commands into actions on the game and its server. The constructor subscribes to the
 * static DSCommand.CommandEvent and Dispose unsubscribes; removing a newly built delegate works
 * because delegates with the same target and method compare equal. Each command type is routed to
 * a private handler. Because DSCommand.Execute raises the event on a thread-pool task, these
 * handlers run off the caller's thread.
 */
using System;
using NetMessage = SFD.NetMessage;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using SFD.States;
using Microsoft.Xna.Framework;
using System.IO;
using Path = System.IO.Path;
using Microsoft.Xna.Framework.Content;
using System.Collections.Concurrent;
namespace SFD
{
	public class DSCommandHandler
	{
		private GameSFD Game;
		private Server Server;

		public DSCommandHandler(GameSFD game, Server server)
		{
			Game = game;
			Server = server;
			DSCommand.CommandEvent += new  DSCommandEvent(DSCommand_CommandEvent);
		}

		public void Dispose() 
		{
			DSCommand.CommandEvent -= new DSCommandEvent(DSCommand_CommandEvent);
		}

		private void DSCommand_CommandEvent(DSCommand e)
		{
			// Exact type comparison: a subclass of a listed command type matches none of these
			// branches and reaches the throw below, inside the raising task.
			if(e.GetType() == typeof(DSCommand.ChatMessage))
			{
				handleDSCommand_ChatMessage((DSCommand.ChatMessage)e);
				return;
			}
			if(e.GetType() == typeof(DSCommand.TogglePreview))
			{
				handleDSCommand_TogglePreview((DSCommand.TogglePreview)e);
				return;
			}
			if(e.GetType() == typeof(DSCommand.ToggleServerState))
			{
				handleDSCommand_ToggleServerState((DSCommand.ToggleServerState)e);
                return;
            }
            if (e.GetType() == typeof(DSCommand.ChangeGameSlot))
            {
                handleDSCommand_ChangeGameSlot((DSCommand.ChangeGameSlot)e);
                return;
            }
			throw new NotImplementedException("DSInfoNotification_NotificationEvent for " + e.GetType().ToString() + " is not implemented");
		}

		private void handleDSCommand_ChatMessage(DSCommand.ChatMessage e)
		{
			if (Game.Server.Running)
			{
				// Chat is dropped while the server is stopped; otherwise it is posted as coming
				// from SFD.Server.ServerUser.
				Game.Server.HandleChatMessage(SFD.Server.ServerUser, e.Message);
			}
		}
        private void handleDSCommand_ChangeGameSlot(DSCommand.ChangeGameSlot e)
        {
            // Unlike chat, this call runs whether or not the server is running.
            Game.Server.ChangeConnectionSlot(SFD.Server.ServerUser, e.Data);
        }
        private void handleDSCommand_TogglePreview(DSCommand.TogglePreview e)
		{
			Game.DSTogglePreview(e.Show);
		}
		private void handleDSCommand_ToggleServerState(DSCommand.ToggleServerState e)
		{
			// Starting a running server or stopping a stopped one does nothing, so repeated
			// toggles are harmless.
			if(e.State == DSCommand.ToggleServerState.StateValue.Start)
			{
				if(!Game.Server.Running)
				{
					Game.Server.Start();
				}
			}
			else if(e.State == DSCommand.ToggleServerState.StateValue.Stop)
			{
                if (Game.Server.Running)
                {
                    Game.Server.Shutdown();
                }
            }
		}
	}
}
