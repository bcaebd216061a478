using System;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Threading;

using CyveDex.Channels;
using CyveDex.Logic.Expressions;
using Xunit;

// The licence context is process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyveDex.Tests
{
	/// <summary>
	/// Stands in for a licensed application: the context's saved key for Expression is the
	/// run-time key that its licence provider accepts. Each test class that makes expressions
	/// derives from ExpressionTest, which sets this context; the logic schema's part, the
	/// channels that an expression's ObjectSearch finds by name, is played by a table here.
	/// </summary>
	public class ExpressionTest
	{
		private class LicensedApplication : LicenseContext
		{
			public override string GetSavedLicenseKey(Type type, Assembly resourceAssembly)
			{
				return type==typeof(Expression) ? "{RUNTIME-LICENCE-KEY-PLACEHOLDER}" : null;
			}
		}

		/// <summary>
		/// The channels that the expressions name.
		/// </summary>
		protected Hashtable channels = new Hashtable();

		public ExpressionTest()
		{
			LicenseManager.CurrentContext = new LicensedApplication();
		}

		/// <summary>
		/// An expression of the given text, its ObjectSearch answered from the channels, connected.
		/// </summary>
		protected Expression Connect(string text)
		{
			Expression expression = new Expression();
			expression.Text = text;
			expression.ObjectSearch += new ObjectSearchEventHandler(Search);
			expression.Connect();
			return expression;
		}

		/// <summary>
		/// The channel of the given name, made on first use.
		/// </summary>
		protected InfoChannel Channel(string name)
		{
			if(channels[name]==null)
				channels[name] = new InfoChannel();
			return (InfoChannel)channels[name];
		}

		private object Search(string name)
		{
			return channels[name];
		}

		/// <summary>
		/// Polls, for ten seconds at the most, until the expression's value reads as shown.
		/// </summary>
		protected static void WaitFor(Expression expression, string shown)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while(expression.ToString()!=shown && watch.ElapsedMilliseconds<10000)
				Thread.Sleep(20);
			Assert.Equal(shown, expression.ToString());
		}

		/// <summary>
		/// Polls, for ten seconds at the most, until the expression's value is at least the
		/// given number; returns that value.
		/// </summary>
		protected static double WaitForAtLeast(Expression expression, double least)
		{
			Stopwatch watch = Stopwatch.StartNew();
			while(!(expression.Value.ToDouble()>=least) && watch.ElapsedMilliseconds<10000)
				Thread.Sleep(20);
			Assert.True(expression.Value.ToDouble()>=least, expression.ToString());
			return expression.Value.ToDouble();
		}
	}
}
