using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

using CyveDex.Channels;
using CyveDex.Logic.Expressions;
using CyveDex.Values;

namespace CyveDex.Example
{
	/// <summary>
	/// Does for one Expression what the logic schema does: holds the channels that it names,
	/// answers its search for them, and prints each value it publishes.
	/// Usage: Example "speed*10+offset" speed=3 offset=1, then lines name=value on standard input.
	/// </summary>
	public class Program
	{
		private static Hashtable channels = new Hashtable();

		public static int Main(string[] args)
		{
			Expression expression;
			try
			{
				expression = new Expression();
			}
			catch(LicenseException e)
			{
				Console.WriteLine(e.Message);
				return 1;
			}
			for(int i=1;i<args.Length;i++)
				Set(args[i]);
			expression.Text = args[0];
			expression.ObjectSearch += new ObjectSearchEventHandler(Search);
			expression.ValueChanged += new ValueChangedEventHandler(Print);
			expression.Connect();
			string line;
			while((line = Console.ReadLine())!=null)
				Set(line);
			expression.Disconnect();
			return 0;
		}

		/// <summary>
		/// Set the channel of a name=value pair, making it on first use: a number becomes a
		/// Double, anything else a Text.
		/// </summary>
		private static void Set(string pair)
		{
			int eq = pair.IndexOf('=');
			if(eq<0)
				return;
			string name = pair.Substring(0,eq).Trim();
			string text = pair.Substring(eq+1).Trim();
			InfoChannel channel = channels[name] as InfoChannel;
			if(channel==null)
			{
				channel = new InfoChannel();
				channels[name] = channel;
			}
			double number;
			if(double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				channel.Value = new CyveDex.Values.Double(number);
			else
				channel.Value = new Text(text);
		}

		private static object Search(string name)
		{
			return channels[name];
		}

		private static void Print(IChannel sender, Value newVal)
		{
			Console.WriteLine(newVal);
		}
	}
}
