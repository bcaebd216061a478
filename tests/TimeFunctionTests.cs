using System.Diagnostics;
using System.Threading;

using CyveDex.Logic.Expressions;
using CyveDex.Values;
using Xunit;

namespace CyveDex.Tests
{
	/// <summary>
	/// The time functions produce their output on the fast updater's ticks.
	/// </summary>
	public class TimeFunctionTests : ExpressionTest
	{
		[Fact]
		public void FilterRisesTowardsTheInput()
		{
			Channel("x").Value = new Double(0);
			Expression expression = Connect("filter(x,1)");
			WaitFor(expression, "0");
			Stopwatch watch = Stopwatch.StartNew();
			Channel("x").Value = new Double(10);
			WaitForAtLeast(expression, 9);
			// 1-exp(-t) reaches 0.9 after 2.3 time constants, not before.
			Assert.InRange(watch.ElapsedMilliseconds, 2000, 10000);
			Assert.True(expression.Value.ToDouble()<10);
			expression.Disconnect();
		}

		[Fact]
		public void RollingMeanWeighsTheInputOverTheRange()
		{
			Channel("x").Value = new Double(4);
			Expression expression = Connect("RollingMean(x,2)");
			Assert.Equal("4", expression.ToString());
			Channel("x").Value = new Double(10);
			Assert.InRange(expression.Value.ToDouble(), 4, 6);
			// The 4 leaves the window as the 10 fills it: 7 after one second.
			Assert.InRange(WaitForAtLeast(expression, 6.5), 6.5, 8.5);
			// Once the 4 has left the window the queue is empty and the output is the input.
			WaitFor(expression, "10");
			expression.Disconnect();
		}

		[Fact]
		public void RollingSDSamplesEachTick()
		{
			Channel("x").Value = new Double(2);
			Expression expression = Connect("RollingSD(x,5)");
			// One sample: below two the deviation is 0.
			WaitFor(expression, "0");
			Thread.Sleep(1000);
			Assert.Equal("0", expression.ToString());
			Channel("x").Value = new Double(4);
			Assert.InRange(WaitForAtLeast(expression, 0.9), 0.9, 1.2);
			expression.Disconnect();
		}

		[Theory]
		[InlineData("filter(x,\"a\")")]
		[InlineData("RollingMean(x,\"a\")")]
		[InlineData("RollingSD(x,\"a\")")]
		public void ARangeThatIsNotANumberIsATypeMismatch(string text)
		{
			Channel("x").Value = new Double(1);
			Expression expression = Connect(text);
			WaitFor(expression, "Type Mismatch");
			expression.Disconnect();
		}
	}
}
