using calnera.browser.commands;
using Xunit;

namespace Host.Tests
{
    public class CommandsTests
    {
        private class Counter
        {
            public int Value;
        }

        private class AddCommand : UndoableCommand
        {
            private readonly Counter m_counter;
            private readonly int m_amount;

            public AddCommand(Counter counter, int amount, ChangeType changeType = ChangeType.Data)
                : base(null, changeType)
            {
                m_counter = counter;
                m_amount = amount;
            }

            public override bool execute()
            {
                m_counter.Value += m_amount;
                return true;
            }

            public override bool undo()
            {
                m_counter.Value -= m_amount;
                return true;
            }
        }

        private class StartJobCommand : AddCommand, IAsynchronousCommand
        {
            public StartJobCommand(Counter counter) : base(counter, 10)
            {
            }
        }

        [Fact]
        public void UndoableCommand_ExecutesUndoesAndRedoes_ThroughTheStack()
        {
            var stack = new CommandStack();
            var counter = new Counter();
            var first = new AddCommand(counter, 1);
            var second = new AddCommand(counter, 2);

            Assert.True(stack.execute(first));
            Assert.True(stack.execute(second));
            Assert.Equal(3, counter.Value);
            Assert.Same(second, stack.getUndoCommand(0));

            Assert.True(stack.undo(2));
            Assert.Equal(0, counter.Value);
            Assert.Same(first, stack.getRedoCommand(0));

            Assert.True(stack.redo());
            Assert.Equal(1, counter.Value);
            Assert.Equal(1, stack.getNumberOfUndos());
            Assert.Equal(1, stack.getNumberOfRedos());

            // A new command drops what could be redone.
            Assert.True(stack.execute(new AddCommand(counter, 5)));
            Assert.Equal(0, stack.getNumberOfRedos());
        }

        [Fact]
        public void AsynchronousCommand_LocksTheStackUntilItFinishes()
        {
            var stack = new CommandStack();
            var counter = new Counter();
            var command = new StartJobCommand(counter);

            Assert.True(stack.execute(command));
            Assert.True(stack.isLocked());
            Assert.False(stack.execute(new AddCommand(counter, 1)));
            Assert.Equal(0, stack.getNumberOfUndos());

            stack.commandFinished(command);

            Assert.False(stack.isLocked());
            Assert.Same(command, stack.getUndoCommand(0));
        }

        [Fact]
        public void UndoNotModifying_TakesCommandsOutWithoutMarkingTheDocumentChanged()
        {
            var stack = new CommandStack();
            var counter = new Counter();
            var modifying = new AddCommand(counter, 1, ChangeType.Modifying);
            stack.execute(modifying);
            stack.markSaved();
            stack.execute(new AddCommand(counter, 2));
            Assert.True(stack.isDirty());

            stack.UndoNotModifying(null);

            Assert.Equal(1, counter.Value);
            Assert.Same(modifying, stack.getUndoCommand(0));
            Assert.False(stack.isDirty());
        }
    }
}
