/*
 * Checks Expression through the ExpressionTest base, whose Connect parses a text, answers its name
 * searches from a channel table and connects it, so each result can be read at once from ToString.
 * The cases cover operator precedence, functions, state results such as Type Mismatch and Over
 * Range, parse error messages, comparisons, following a channel's changes, Text taking effect only
 * on Connect, and Text surviving binary serialization.
 */
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;

using CyveDex.Channels;
using CyveDex.Logic.Expressions;
using CyveDex.Values;
using Xunit;

namespace CyveDex.Tests
{
	public class ExpressionTests : ExpressionTest
	{
		/// <summary>
		/// Each text is evaluated with no channels, so only literals, operators and the constant π
		/// take part; 1/0 shows Infinity, as Double division gives.
		/// </summary>
		[Theory]
		[InlineData("1+2*3", "7")]
		[InlineData("2*3+1", "7")]
		[InlineData("1-2-3", "-4")]
		[InlineData("(1+2)*3", "9")]
		[InlineData("2*(3+4)", "14")]
		[InlineData("2*-3", "-6")]
		[InlineData("10/4", "2.5")]
		[InlineData("1/0", "Infinity")]
		[InlineData("1e5", "100000")]
		[InlineData("\"ab\"+\"cd\"", "abcd")]
		[InlineData("not true or true", "True")]
		[InlineData("1<2 and 3>2", "True")]
		[InlineData("1 = \"a\"", "Type Mismatch")]
		[InlineData("1+\"a\"", "Type Mismatch")]
		[InlineData("-\"a\"", "Type Mismatch")]
		[InlineData("not \"a\"", "Type Mismatch")]
		[InlineData("π", "3.14159265358979")]
		public void Evaluates(string text, string shown)
		{
			Assert.Equal(shown, Connect(text).ToString());
		}

		[Theory]
		[InlineData("max(1,5,3)", "5")]
		[InlineData("min(4,2,3)", "2")]
		[InlineData("mean(2,4,9)", "5")]
		[InlineData("mean(2,\"a\")", "Type Mismatch")]
		[InlineData("log(8,2)", "3")]
		[InlineData("log(1)", "0")]
		[InlineData("√(16)", "4")]
		[InlineData("limit(15,0,10)", "10")]
		[InlineData("limit(-5,0,10)", "0")]
		[InlineData("if(1>2,\"a\",\"b\")", "b")]
		[InlineData("if(\"x\",1,2)", "Type Mismatch")]
		[InlineData("choose(2,\"Yes\",\"No\")", "No")]
		[InlineData("choose(5,1,2)", "Over Range")]
		[InlineData("choose(0,1,2)", "Under Range")]
		[InlineData("abs(\"x\")", "Type Mismatch")]
		[InlineData("-abs(-1)", "-1")]
		public void CallsFunctions(string text, string shown)
		{
			Assert.Equal(shown, Connect(text).ToString());
		}

		[Fact]
		public void FollowsVariables()
		{
			// The channel is set before Connect so the first evaluation finds 3 and gives 3*10 =
			// 30.
			Channel("speed").Value = new Double(3);
			Expression expression = Connect("speed*10");
			Assert.Equal("30", expression.ToString());
			// Setting the channel's Value raises ValueChanged, and the expression must follow at
			// once, with no wait: 4*10 = 40.
			Channel("speed").Value = new Double(4);
			Assert.Equal("40", expression.ToString());
			// Disconnected, the expression's tree no longer listens to the channel.
			expression.Disconnect();
			// A field-like event keeps its handlers in a private field of the same name; null
			// there means no handler is left on the channel.
			Assert.Null(typeof(InfoChannel).GetField("ValueChanged", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Channel("speed")));
			// A name that ObjectSearch cannot find leaves the value NotConnected.
			Assert.Equal(CyveDex.Values.Values.NotConnected, Connect("nosuch").Value);
		}

		[Theory]
		[InlineData("\"abc", "Missing Quote")]
		[InlineData("1+2)", "Too many closing brackets")]
		[InlineData("(1+2", "Missing closing bracket")]
		[InlineData("1,2", "No matching function")]
		[InlineData("max(1,2,3,4,5,6,7,8,9,10,11)", "Too many parameters")]
		[InlineData("abs(1,2)", "Too many parameters")]
		[InlineData("1 2", "Unrecognised Operator")]
		[InlineData("2x", "Unrecognised Number")]
		public void ShowsParseErrors(string text, string error)
		{
			// Only the start is checked, so the message may go on after the error's name.
			Assert.StartsWith(error, Connect(text).ToString());
		}

		[Theory]
		[InlineData("1 <= 2", "True")]
		[InlineData("2 <= 2", "True")]
		[InlineData("3 <= 2", "False")]
		[InlineData("1 <> 2", "True")]
		[InlineData("2 <> 2", "False")]
		[InlineData("2 >= 1", "True")]
		[InlineData("1 >= 2", "False")]
		[InlineData("1 == 1", "True")]
		[InlineData("1 <= \"a\"", "Type Mismatch")]
		[InlineData("1 < 2", "True")]
		[InlineData("2 > 1", "True")]
		[InlineData("1 = 1", "True")]
		[InlineData("\"a\" < \"b\"", "True")]
		public void Compares(string text, string shown)
		{
			Assert.Equal(shown, Connect(text).ToString());
		}

		private int textChanges;

		private void CountTextChanges(object sender, PropertyChangedEventArgs e)
		{
			if(e.PropertyName=="Text")
				textChanges++;
		}

		[Fact]
		public void TextTakesEffectOnConnectAndDisconnectPublishesNotConnected()
		{
			Expression expression = Connect("1+1");
			expression.PropertyChanged += new PropertyChangedEventHandler(CountTextChanges);
			// Setting the same text twice counts once, and the old tree still gives 1+1 = 2 until
			// Connect builds the new one.
			expression.Text = "2+2";
			expression.Text = "2+2";
			Assert.Equal(1, textChanges);
			Assert.Equal("2", expression.ToString());
			expression.Connect();
			Assert.Equal("4", expression.ToString());
			expression.Disconnect();
			// A second Disconnect must not throw.
			expression.Disconnect();
			Assert.Equal(CyveDex.Values.Values.NotConnected, expression.Value);
		}

		[Fact]
		public void SerializationKeepsText()
		{
			Expression expression = new Expression();
			expression.Text = "max(1,2)";
			BinaryFormatter formatter = new BinaryFormatter();
			MemoryStream stream = new MemoryStream();
			formatter.Serialize(stream, expression);
			stream.Position = 0;
			// Only Text is checked after the round trip through the stream.
			Assert.Equal("max(1,2)", ((Expression)formatter.Deserialize(stream)).Text);
		}
	}
}
