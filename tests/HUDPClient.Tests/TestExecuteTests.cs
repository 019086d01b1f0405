/*
 * Checks that Test.Execute runs the step delegate, returns the resulting state and stores it along
 * with any note the step set. An exception thrown by the step is kept and gives Failed instead of
 * escaping, and Reset clears the state, the exception and the elapsed time.
 */
using System;
using HUDPClient.ViewModels.Tests;
using Xunit;

namespace HUDPClient.Tests
{
    public class TestExecuteTests
    {
        [Fact]
        public void PassingStepPassesAndKeepsItsNote()
        {
            var test = new Test("step", t => t.Note = "12.5 В");

            Assert.Equal(TestStates.Passed, test.Execute());
            Assert.Equal(TestStates.Passed, test.State);
            Assert.Equal("12.5 В", test.Note);
            Assert.Null(test.Exception);
        }

        [Fact]
        public void FailingStepFailsKeepingItsExceptionUntilReset()
        {
            var error = new InvalidOperationException("нет ответа");
            var test = new Test("step", t => throw error);

            Assert.Equal(TestStates.Failed, test.Execute());
            Assert.Same(error, test.Exception);
            Assert.True(test.ElapsedTime >= TimeSpan.Zero);

            test.Reset();

            Assert.Equal(TestStates.None, test.State);
            Assert.Null(test.Exception);
            Assert.Equal(TimeSpan.Zero, test.ElapsedTime);
        }
    }
}
