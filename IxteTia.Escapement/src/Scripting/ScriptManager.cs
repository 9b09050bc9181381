/*
 * Owns the running commands and steps each one once per Update with the scene's elapsed time,
 * disposing and dropping those that finish. Execute runs a new command once at once with dt 0. If
 * it is still unfinished, it waits in commandsToAdd until the end of the next Update, so the list
 * being walked never changes mid-loop.
 */
using System.Collections.Generic;



namespace IxteTia.Escapement.Scripting
{
    public class ScriptManager
    {
        readonly List<Command> commands = new List<Command>(45);
        readonly List<Command> commandsToAdd = new List<Command>(45);
        Scene scene;

        public ScriptManager(Scene scene)
        {
            this.scene = scene;
        }

        public void Update()
        {
            // Walking backwards keeps RemoveAt from shifting commands that have not been visited
            // yet.
            for (var i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].Run(scene.Elapsed);
                if (commands[i].IsComplete)
                {
                    commands[i].Dispose();
                    commands.RemoveAt(i);
                }
            }

            if (commandsToAdd.Count > 0)
            {
                for (var i = 0; i < commandsToAdd.Count;i ++ )
                    commands.Add(commandsToAdd[i]);
                commandsToAdd.Clear();
            }
        }

        public Command Execute(Script script)
        {
            return Execute(new Command(script));
        }

        public Command Execute(Command command)
        {
            command.Run(0);
            if (!command.IsComplete)
            {
                commandsToAdd.Add(command);
            }
            return command;
        }

        /// <summary>
        /// Fast remove of everything
        /// </summary>
        public void Clear()
        {
            // Drops all commands without calling Dispose on them.
            commands.Clear();
            commandsToAdd.Clear();
        }
    }
}
