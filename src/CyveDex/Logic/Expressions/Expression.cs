using System;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using Microsoft.Win32;

using CyveDex.Channels;
using CyveDex.Values;
using CyveDex.Services;

using Double = CyveDex.Values.Double;
using Boolean = CyveDex.Values.Boolean;

namespace CyveDex.Logic.Expressions
{
	/// <summary>
	/// <para>
	/// An expression which can be evaluted to give a result.
	/// </para>
	/// <para>
	/// The expression can contain the following:
	/// </para>
	/// <para>
	/// Operands. May be numeric values, string values (use ") true or false.
	/// </para>
	/// <para>
	/// Operators. Binary operators are +, -, /, *. Unary operators are not.
	/// </para>
	/// <para>
	/// Functions. Funtions are abs(x), cos(x), exp(x), if(test,if true,if false), limit(x,min,max), log(x), max(a,b,..),
	/// min(a,b,...), pow(x,y), sin(x), sqrt(x), tan(x). Factorials are not yet supported.
	/// </para>
	/// <para>
	/// Boolean values. This is the result of a test comparison. True will evaluate to true. False will evaluate to false.</para>
	/// <para>
	/// Comparison operators. ==, &lt;&gt;, &gt;=,>=,&lt; and ,=&gt;. These operators compare it's left hand side with it's right hand side
	/// and return true or false as a boolean value. Note that the left hand type must match the right hand type.
	/// </para>
	/// <para>
	/// Operator precedence.
	/// 1.() 
	/// 2.not
	/// 3.and
	/// 4.xor
	/// 5.or
	/// 6.+,-
	/// 7.*,/
	/// 8.<,>=
	/// 9 == &lt;&gt;.
	/// </para>
	/// </summary>
	[Description("Expression")]
	[LicenseProvider(typeof(Expression.LicenseProvider))]
	[Reference(ProjectNumber="P9790",ProjectName="CyveDex")]
	[Copyright("Copyright 2003 ZENLETRA Dordano Ltd.")]
	[ChangeRecord(1.0, "01 01 2003", "J. Smith", "Original version")]
	[Serializable]
	public partial class Expression : InfoChannel, ISerializable
	{
		#region internal node definitions

		/// <summary>
		/// <para>
		/// A node in the expression tree. An expression can be in one of three forms, binary operator,
		/// unary operator and operand. Binary operators can have two subnodes, these are the two operands
		/// for the operator.
		/// Unary operators have one subnode which is the operand for the operator.
		/// An operand has no subnodes.
		/// </para>
		/// <para>
		/// As the expression TEXT is parsed nodes are added to the current node until that node is complete. At this
		/// point the current node is set to the node's parent.
		/// </para>
		/// </summary>
		private class Node
		{
      /// <summary>
			/// <para>
			/// Thisd delegate is the prototype for a value changed event handler.
			/// </para>
			/// </summary>
			/// <param name="index">
			/// The index is the index of the node's subnode that has changed. This allows the node the ability to perform
			/// a specific action depending on the changed node.
			/// </param>
			/// <param name="newVal">
			/// Value is the new value of the subnode.
			/// </param>
			
      public delegate void ValueChangedEventHandler(int index,Value newVal);

			#region event declaration

      private ValueChangedEventHandler valueChanged;

			/// <summary>
			/// <para>
			/// Subscribe or unsubscribe to the value changed event.
			/// </para>
			/// </summary>
			
      public event ValueChangedEventHandler ValueChanged
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { valueChanged += value; }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { valueChanged -= value; }
			}

			/// <summary>
			/// <para>
      /// Fire the ValueChanged event. The node uses this method tp tell it's subscriber that it's value has changed.
			/// </para>
			/// </summary>
			/// <param name="newVal">
      /// Value is the node's new value after the value changed event
			/// </param>

      protected void OnValueChanged(Value newVal)
			{
				if(valueChanged!=null)
					valueChanged(Id,newVal);
			}

			#endregion

			#region delegate method and fire Method

			#region event declaration

			private ObjectSearchEventHandler objectSearch;

			/// <summary>
			/// <para>
			/// Subscribe or unsubscribe to the object search event.
			/// </para>
			/// </summary>
			public event ObjectSearchEventHandler ObjectSearch
			{
				[MethodImpl(MethodImplOptions.Synchronized)]
				add { objectSearch += value; }
				[MethodImpl(MethodImplOptions.Synchronized)]
				remove { objectSearch -= value; }
			}

			/// <summary>
      /// Fire the ObjectSearch event. This event gives the node the chance to create a channel object of it's own if it can't
      /// find the named channel within it's chain of parent nodes.
			/// </summary>
			/// <param name="ObjectName">
      /// ObjectName is the name of the channel for which the node is looking
			/// </param>

			protected object OnObjectSearch(string ObjectName)
			{
				if(objectSearch==null)
					return null;
        return objectSearch(ObjectName);
			}

			#endregion

			#endregion

			#region public declaration

			/// <summary>
			/// <para>
			/// The number of subnodes. A unary operator can only have one. A binary operator can only have two.
			/// </para>
			/// </summary>
			public int NoOfNodes;
			/// <summary>
			/// <para>
      /// Reference to this node's parent.
			/// </para>
			/// </summary>
			public Node Parent;

			/// <summary>
			/// <para>
      /// If this node was created from within brackets what is set this to the number of brackets.
			/// </para>
			/// </summary>
			/// <remarks>
			/// This is to determine termination points for binary operators.
			/// </remarks>

			public int NoOfBrackets;

			/// <summary>
			/// <para>
			/// An array of subnodes for this node.
			/// </para>
			/// </summary>
			public Node[] NodeList;

			/// <summary>
			/// <para>
			/// An array of value objects for the subnodes. The array will have NoOfnodes items
			/// all of which initially will be set to the value NotConnected.
			/// </para>
			/// </summary>
			protected Value[] Values;
			
			/// <summary>
			/// A value from 0-9 indicating this node's precedence. 0 is the weakest association.
			/// </summary>

			public int Precedence;
			/// <summary>
			/// When connecting the tree each node will be given an id. This is used to pass back to the ValueChanged
			/// delegate so nodes can determine which of their subnodes has changed.
			/// </summary>
			
			public int Id;
			#endregion

			/// <summary>
			/// <para>
      /// Basic node constructor. Sets up the value array and the node list array.
			/// </para>
			/// </summary>
			///<param name="NoOfNodes">
			/// The number of subnodes for the node.
			///</param>

			public Node(int NoOfNodes)
			{
				// Every operand slot starts as NotConnected, so a node that calculates before all
				// inputs arrive works on that marker instead of null.
				this.Values = new Value[NoOfNodes];
				for(int i=0;i<NoOfNodes;i++)
					this.Values[i] = CyveDex.Values.Values.NotConnected;
				NodeList = new Node[NoOfNodes];
			}

			private Value objValue;

			/// <summary>
			/// Value. The node's current value.
			/// </summary>
			
			public virtual Value Value
			{
				// Value holds the last published result. It stays null until the first
				// calculation.
				get{ return objValue;}
				// The event fires only on a real change: null to value, value to null, or a value
				// not Equal to the old one. Recalculating to an equal value does not cascade up
				// the tree.
				set
				{
					if(objValue==null)
					{
						if(value!=null)
						{
							objValue = value;
							OnValueChanged(value);
						}
					}
					else
					{
						if(value == null)
						{
							objValue = value;
							OnValueChanged(value);
						}
						else
						{
							if(!objValue.Equals(value))
							{
								objValue = value;
								OnValueChanged(value);
							}
						}
					}
				}
			}

			/// <summary>
			/// <para>
			/// This virtual function is called when the node is connected. It subscribes the node to each subnode and connects them.
			/// Overridden by the variable node to subscribe and connect the external variable channel etc.
			/// </para>
			/// </summary>
			
			public virtual void Connect()
			{
				// Ids are slot positions, 0 to NoOfNodes-1. The parent uses them in
				// Node_OnValueChanged to store each operand in the matching Values slot.
				int id=0;
				for(int i=0;i<NoOfNodes;i++)
				{
					Node hNode = NodeList[i];
					hNode.Id = id++;
					// The parent subscribes before calling the child's Connect, so a constant's
					// value pushed during Connect reaches the parent at once.
					hNode.valueChanged +=new ValueChangedEventHandler(Node_OnValueChanged);
					hNode.Connect();
				}
			}

			/// <summary>
			/// Disconnect from unconnect from all items and unsubscribe from subnode events.
			/// </summary>
			
			public virtual void Disconnect()
			{
				for(int i=0;i<NoOfNodes;i++)
				{
					Node hNode = NodeList[i];
					// The handler is removed by delegate equality, which matches the one added in
					// Connect for the same target and method.
					hNode.valueChanged -=new ValueChangedEventHandler(Node_OnValueChanged);
					hNode.Disconnect();
				}
			}

			/// <summary>
			/// Default event handler for subnode value changed event. If there is a new value call the calculate
			/// routine for the new value.
			/// </summary>
			/// <param name="index">
			/// Index of the subnode which has changed
			/// </param>
			/// <param name="newVal">
			/// The subnode's new value.
			/// </param>
		    
			protected virtual void Node_OnValueChanged(int index,Value newVal)
			{
				// A null from a subnode is ignored. The previous operand stays in Values and no
				// recalculation happens.
				if(newVal!=null)
				{
					Values[index] = newVal;
					Calculate();
				}
			}

			/// <summary>
			/// Calculate the node's value. Dummy version is no implementation.
			/// </summary>
			
			protected virtual void Calculate()
			{
				Value = new Text("Not implemented.");
			}
		}

		/// <summary>
		/// Base class for binary operator nodes.
		/// </summary>
		private class BinaryOperator : Node
		{
			/// <summary>
			/// Will always have two subnodes
			/// </summary>
			
			public BinaryOperator() : base(2){}
		}

		/// <summary>
		/// Base class for unary operator nodes.
    /// </summary>
    
		private class UnaryOperator : Node
		{
			/// <summary>
			/// Will always have one subnode
			/// </summary>
			public UnaryOperator() : base(1){}
		}

		/// <summary>
		/// Unary + operator
		/// </summary>
		
		class PlusOperator : UnaryOperator
		{
			///<summary>
      /// Set node specific values
			///</summary>
			
			public PlusOperator()
			{
        Precedence = 9;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			
			protected override void Calculate()
			{
				Value = Values[0];
			}
		}

		/// <summary>
		/// Unary - operator
		/// </summary>
		class MinusOperator : UnaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public MinusOperator()
			{
        Precedence = 9;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
        // Negation is multiplication by -1, so it follows whatever Multiply does for non-numeric
        // values.
        Value = Values[0].Multiply(new Double(-1));
			}
		}

		/// <summary>
		/// Not operator
		/// </summary>
		class NotOperator : UnaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public NotOperator()
			{
        Precedence = 8;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				try
				{
					// Convert.ToBoolean throws when the operand cannot be read as a boolean. That
					// exception is turned into TypeMismatch.
					Value = Convert.ToBoolean(Values[0])?CyveDex.Values.Values.False:CyveDex.Values.Values.True;
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
				}
			}
		}

		/// <summary>
		/// AND operator
		/// </summary>
		class AndOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public AndOperator()
			{
        Precedence = 3;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				try
				{
					// Both operands are converted before && and ||, so a non-boolean operand gives
					// TypeMismatch even when the result is already decided.
					Value = Convert.ToBoolean(Values[0]) && Convert.ToBoolean(Values[1])?CyveDex.Values.Values.True:CyveDex.Values.Values.False;
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
				}
			}
		}

		/// <summary>
		/// XOR operator
		/// </summary>
		class XorOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public XorOperator()
			{
        Precedence = 2;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				try
				{
					Value = Convert.ToBoolean(Values[0]) ^ Convert.ToBoolean(Values[1])?CyveDex.Values.Values.True:CyveDex.Values.Values.False;
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
				}
			}
		}

		/// <summary>
		/// OR operator
		/// </summary>
		class OrOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public OrOperator()
			{
        Precedence = 2;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				try
				{
					Value = Convert.ToBoolean(Values[0]) || Convert.ToBoolean(Values[1])?CyveDex.Values.Values.True:CyveDex.Values.Values.False;
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
				}
			}
		}

		/// <summary>
		/// Add operator
		/// </summary>
		class AddOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public AddOperator()
			{
        Precedence = 6;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				Value = Values[0].Add(Values[1]);
			}
		}

		/// <summary>
		/// * operator
		/// </summary>
		class TimesOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public TimesOperator()
			{
        Precedence = 7;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				Value = Values[0].Multiply(Values[1]);
			}
		}

		/// <summary>
		/// - operator
		/// </summary>
		class SubtractOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public SubtractOperator()
			{
        Precedence = 6;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				Value = Values[0].Subtract(Values[1]);
			}
		}

		/// <summary>
		/// / operator
		/// </summary>
		class DivideOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public DivideOperator()
			{
        Precedence = 7;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				Value = Values[0].Divide(Values[1]);
			}
		}
		
		/// <summary>
		/// Variable name
		/// </summary>
		
		class Variable : Node
		{
			/// <summary>
			/// The name of the variable.
			/// </summary>
			public string VariableName;

			/// <summary>
			/// The channel found on Connect, to be unsubscribed from on Disconnect.
			/// </summary>
			private IChannel channel;

			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public Variable() : base(0){}

			/// <summary>
			/// Connect this and all subnodes.
			/// </summary>
			
			public override void Connect()
			{
        // A variable has no subnodes, so base.Connect does nothing here. The channel is then
        // looked up through ObjectSearch.
        base.Connect();
				// Typically first search the current list of channels within the logic schema
				object obj = OnObjectSearch(VariableName);
				if(obj!=null)
				{
					IChannel ch = obj as IChannel;
					if(ch!=null)
					{
						// the channel was found. Set the value and subscrin=be to events.
							OnValueChanged(ch.Value);
							ch.ValueChanged +=new CyveDex.Channels.ValueChangedEventHandler(Variable_OnValueChanged);
							channel = ch;
            return;
					}
        }
      }

			/// <summary>
			/// Unsubscribe from the channel, so that a thrown away tree no longer follows it.
			/// </summary>

			public override void Disconnect()
			{
				if(channel!=null)
					channel.ValueChanged -=new CyveDex.Channels.ValueChangedEventHandler(Variable_OnValueChanged);
				base.Disconnect();
			}

			/// <summary>
			/// The subscribed's value has changed. Notify my subscriber, i.e. my parent node.
			/// </summary>
			/// <param name="sender">The channel of the changed value</param>
			/// <param name="newVal">The new Value of the variable</param>

			private void Variable_OnValueChanged(IChannel sender, Value newVal)
			{
				OnValueChanged(newVal);
			}
		}

		/// <summary>
		/// Constant nodes with a known value at parse time.
		/// </summary>

		class StringConstant : Node
		{
			private Value val;
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public StringConstant(string text) : base(0)
			{
				val = new Text(text);
			}
			/// <summary>
			/// Notify value changed with the constant's value as this nodes will never change
			/// </summary>
			
			public override void Connect()
			{
        // A constant publishes its value once, on connect, and never changes after that.
        OnValueChanged(val);
      }
		}

		/// <summary>
		/// Constant nodes with a known value at parse time.
		/// </summary>

		class NumericConstant : Node
		{
			private Double val;
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public NumericConstant(string text) : base(0)
			{
				val = new Double(text);
			}
			/// <summary>
			/// Notify value changed with the constant's value as this nodes will never change
			/// </summary>
			
			public override void Connect()
			{
        OnValueChanged(val);
      }
		}

		/// <summary>
		/// The root node of the whole expression tree
		/// </summary>

		class Root : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes and set specific values
			/// </summary>

			public Root() : base(1)
			{
        Precedence = 1;
      }
			
			/// <summary>
			/// Pass on the new value to any variable subscribing to the root.
			/// </summary>
      
			private void expr_OnValueChanged(int index,Value newVal)
			{
				Value=newVal;
			}

			/// <summary>
			/// Before calling connect for all subnodes subscribe to inner node's value changed events
			/// </summary>
			
			public override void Connect()
			{
				// The root has one slot. It subscribes before connecting the child so that the
				// value published during connect reaches it.
				if(NodeList[0]!=null)
				{
					NodeList[0].ValueChanged +=new ValueChangedEventHandler(expr_OnValueChanged);
					NodeList[0].Connect();
				}
			}
		}

		/// <summary>
		/// Base class for all functions
		/// </summary>

		class Function : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes and set specific values
			/// </summary>
			///<param name="noOfNodes">
			/// Number of subnodes
			///</param>

			public Function(int noOfNodes) : base(noOfNodes)
			{
				// 255 marks a function node. The comma and bracket handling in Parse look for this
				// value.
				Precedence = 255;
			}

			/// <summary>
			/// Read the second operand as a range in seconds, for the rolling functions. A range
			/// that is not a number publishes TypeMismatch and gives false.
			/// </summary>
			protected bool ReadRange(ref TimeSpan range)
			{
				double seconds = Values[1].ToDouble();
				if(double.IsNaN(seconds))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return false;
				}
				range = TimeSpan.FromSeconds(seconds);
				return true;
			}
		}

		/// <summary>
		/// Abs or |x|
		/// </summary>
		
		class AbsFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public AbsFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Abs(dVal));
			}
		}

		/// <summary>
		/// Cos
		/// </summary>
		class CosFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public CosFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Cos(dVal));
			}
		}

		/// <summary>
		/// Exp or e^x
		/// </summary>
		class ExpFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public ExpFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Exp(dVal));
			}
		}

		/// <summary>
		/// Floor
		/// </summary>
		class FloorFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public FloorFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Floor(dVal));
			}
		}

		/// <summary>
		/// Limit
		/// </summary>
		class LimitFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public LimitFunction() : base(3){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				double dVal1 = Values[1].ToDouble();
				double dVal2 = Values[2].ToDouble();
				if(double.IsNaN(dVal) ||double.IsNaN(dVal1) ||double.IsNaN(dVal2))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				// The bound is returned as the original Value object, not converted to Double.
				// Limit keeps the operand's own value type.
				if(dVal<dVal1)
				{
					Value = Values[1];
					return;
				}
				if(dVal>dVal2)
				{
					Value = Values[2];
					return;
				}
				Value = Values[0];
			}
		}

		/// <summary>
		/// Log
		/// </summary>
		class LogFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public LogFunction() : base(2){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal;
				// With one argument this is the natural log. With two it is log of the first
				// argument to the base of the second. Example: log(8,2) gives 3.
				if(NoOfNodes==1)
				{
					dVal = Values[0].ToDouble();
					if(double.IsNaN(dVal))
					{
						Value = CyveDex.Values.Values.TypeMismatch;
						return;
					}
					Value = new Double(Math.Log(dVal));
					return;
				}
				double dVal1 = Values[0].ToDouble();
				double dVal2 = Values[1].ToDouble();
				if(double.IsNaN(dVal1) ||double.IsNaN(dVal2))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Log(dVal1,dVal2));
			}
		}

		/// <summary>
		/// Max
		/// </summary>
		class MaxFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public MaxFunction() : base(10){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				// NaN operands are not checked here. A comparison with NaN is false, so a NaN
				// after the first slot is skipped, while a NaN in the first slot stays unless a
				// later value compares greater.
				for(int i=1;i<NoOfNodes;i++)
				{
					double dVal1 = Values[i].ToDouble();
					if(dVal1>dVal)
						dVal = dVal1;
				}
				Value = new Double(dVal);
			}
		}

		/// <summary>
		/// Mean of all supplied values
		/// </summary>
		class MeanFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public MeanFunction() : base(10){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = 0;
				for(int i=0;i<NoOfNodes;i++)
				{
					double dVal1 = Values[i].ToDouble();
					if(double.IsNaN(dVal1))
					{
						Value = CyveDex.Values.Values.TypeMismatch;
						return;
					}
					dVal += Values[i].ToDouble();
				}
				// The sum is divided by NoOfNodes. Example: 2, 4 and 9 give 15/3 = 5.
				Value = new Double(dVal/NoOfNodes);
			}
		}

		/// <summary>
		/// Min
		/// </summary>
		
		class MinFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public MinFunction() : base(10){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				for(int i=1;i<NoOfNodes;i++)
				{
					double dVal1 = Values[i].ToDouble();
					if(dVal1<dVal)
						dVal = dVal1;
				}
				Value = new Double(dVal);
			}
		}
		
		/// <summary>
		/// Pow
		/// </summary>
		
		class PowFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public PowFunction() : base(2){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				double dVal1 = Values[1].ToDouble();
				if(double.IsNaN(dVal) || double.IsNaN(dVal1))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Pow(dVal,dVal1));
			}
		}

		/// <summary>
		/// Sin(x)`
		/// </summary>
		
		class SinFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public SinFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Sin(dVal));
			}
		}

		/// <summary>
		/// Sqrt(x) or Square root 
		/// </summary>
		
		class SqrtFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public SqrtFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Sqrt(dVal));
			}
		}

		/// <summary>
		/// Tan(x)
		/// </summary>
		
		class TanFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public TanFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Tan(dVal));
			}
		}

		/// <summary>
		/// If(expr,x,y)
		/// </summary>
		
		class IfFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public IfFunction() : base(3){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				try
				{
					bool bVal = Convert.ToBoolean(Values[0]);
					if(bVal)
					{
						Value = Values[1];
					}
					else
					{
						Value = Values[2];
					}
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
				}
			}
		}

		/// <summary>
		/// Atan(x)
		/// </summary>
		
		class AtanFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public AtanFunction() : base(1){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				double dVal = Values[0].ToDouble();
				if(double.IsNaN(dVal))
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				Value = new Double(Math.Atan(dVal));
			}
		}

		/// <summary>
		/// A constant refering to an infinite value
		/// </summary>
		
		class InfinityConstant : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public InfinityConstant() : base(0){}
			/// <summary>
			/// Notify with the constant value.
			/// </summary>
			
			public override void Connect()
			{
				OnValueChanged(CyveDex.Values.Values.PositiveInfinity);
			}
		}

		/// <summary>
		/// A constant refering to the value of PI
		/// </summary>
		
		class PiConstant : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public PiConstant() : base(0){}
			/// <summary>
			/// Notify with the constant value.
			/// </summary>
			
			public override void Connect()
			{
				OnValueChanged(CyveDex.Values.Values.Pi);
			}
		}

		/// <summary>
		/// Choose(index,x,x,x...) where index =1 => first etc. (1 origin).
		/// </summary>
		
		class ChooseFunction : Function
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public ChooseFunction() : base(10){}
			/// <summary>
			/// Perform the calculation
			/// </summary>
			
			protected override void Calculate()
			{
				int index;
				// Note index has a 1 offset so choos(2,"Yes","No") gives No.
				try
				{
					// Values[0] is the selector, so the choices start at slot 1.
					// choose(2,"Yes","No") gives "No".
					index = Convert.ToInt32(Values[0]);
				}
				catch(Exception)
				{
					Value = CyveDex.Values.Values.TypeMismatch;
					return;
				}
				// A selector at or above NoOfNodes gives OverRange, and one below 1 gives
				// UnderRange.
				if(index>=NoOfNodes)
				{
					Value = CyveDex.Values.Values.OverRange;
					return;
				}
				if(index<1)
				{
					Value = CyveDex.Values.Values.UnderRange;
					return;
				}
				Value = Values[index];
			}
		}
		
		/// <summary>
		/// First roder analog Filter
		/// </summary>
		class FilterFunction : Function
		{
			/// <summary>
			/// Filter state. This holds the smoothed output between update ticks, and Connect
			/// clears the failed flag's effect by setting it true.
			/// </summary>
			private double old_value = 0;

			private Updater.UpdateEventHandler hdlr;
			/// <summary>
			/// While this is true, the next tick seeds the filter from the raw input instead of
			/// blending. This is true at construction, on every Connect, and after a non-numeric
			/// input.
			/// </summary>
			private bool failed = true;

			/// <summary>
			/// This guards against subscribing the same handler to FastUpdater twice when Connect
			/// is called again without a Disconnect.
			/// </summary>
			private bool connected = false;

			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			public FilterFunction() : base(2)
			{
				if(hdlr==null)
					hdlr = new Updater.UpdateEventHandler(update_proc);
			}

			/// <summary>
			/// Runs on every FastUpdater tick, not on input change. Calculate is empty, so this is
			/// the only place the filter output is produced.
			/// </summary>
			private void update_proc()
			{
				if(!failed)
				{
					double val = Values[0].ToDouble();
					double time = Values[1].ToDouble();
					// dt is the updater period and Values[1] is the time constant, in the same
					// units. Example: dt 0.1 and time 1 give fac = exp(-0.1), about 0.905. From
					// old 0 with input 10, the output is about 0.95.
					double dt = Services.FastUpdater.UpdateRate;
					if(double.IsNaN(val) || double.IsNaN(time))
					{
						failed = true;
						Value = CyveDex.Values.Values.TypeMismatch;
						return;
					}
					// If time is 0, -dt/0 is negative infinity and fac becomes 0, so the output
					// follows the input directly. If time is negative, fac is above 1 and the
					// output grows.
					double fac = Math.Exp(-dt / (time));
					// An infinite factor is replaced by 1, which holds the previous output
					// unchanged instead of producing an infinite or NaN result.
					if(double.IsInfinity(fac))
						fac = 1;
					old_value = (old_value * fac) + (val * (1-fac));
				}
				else
				{
					// First tick after a connect or a failure: the output jumps straight to the
					// input so the filter does not ramp up from 0.
					old_value = Values[0].ToDouble();
					if(double.IsNaN(old_value))
					{
						Value = CyveDex.Values.Values.TypeMismatch;
						return;
					}
				}
				Value = new Double(old_value);
				// This is reached only when a numeric value was published, so the next tick blends
				// instead of reseeding.
				failed = false;
			}
			public override void Connect()
			{
        base.Connect();
				// The flag is reset on every connect, even a repeated one, so a reconnected filter
				// restarts from the current input.
				failed = true;
				if(!connected)
				{
					Services.FastUpdater.Update += hdlr;
					connected = true;
				}
			}
			public override void Disconnect()
			{
				// Unsubscribe before disconnecting the subnodes, so no tick runs against inputs
				// that are being torn down.
				if(connected)
				{
					Services.FastUpdater.Update -= hdlr;
					connected = false;
				}
				base.Disconnect();
			}
			/// <summary>
			/// Input changes only store the new operand in Values. The output is produced on the
			/// updater tick in update_proc.
			/// </summary>
			protected override void Calculate()
			{
			}

		}

		/// <summary>
		/// &lt; less than operator
		/// </summary>
		
		class LessThanOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public LessThanOperator()
			{
        Precedence = 5;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				// Comparisons need both operands of exactly the same runtime type. A number
				// against a string gives TypeMismatch instead of a result.
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i<0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// &gt; more than operator
		/// </summary>
		class MoreThanOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public MoreThanOperator()
			{
        Precedence = 5;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i>0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// = equal to operator
		/// </summary>
		
		class EqualToOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public EqualToOperator()
			{
        Precedence = 4;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i==0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// &lt;= less than or equal to operator
		/// </summary>
		
		class LessThanOrEqualToOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public LessThanOrEqualToOperator()
			{
        Precedence = 5;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i<=0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// &gt;= more than or equal to operator
		/// </summary>
		
		class MoreThanOrEqualToOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public MoreThanOrEqualToOperator()
			{
        Precedence = 5;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i>=0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// &lt;&gt; not equal to operator
		/// </summary>
		
		class NotEqualToOperator : BinaryOperator
		{
			/// <summary>
			/// Set node specific values
			/// </summary>

			public NotEqualToOperator()
			{
        Precedence = 4;
			}

			/// <summary>
			/// Calculate the new result.
			/// </summary>
			protected override void Calculate()
			{
				if(Values[0].GetType().Equals(Values[1].GetType()))
				{
					IComparable left = Values[0];
					IComparable right = Values[1];
					int i = left.CompareTo(right);
					Value = new Boolean(i!=0);
					return;
				}
				Value = CyveDex.Values.Values.TypeMismatch;
			}
		}

		/// <summary>
		/// The constant true
		/// </summary>
		
		class TrueConstant : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public TrueConstant() : base(0){}
			/// <summary>
			/// Notify with the constant value.
			/// </summary>
			
			public override void Connect()
			{
				OnValueChanged(CyveDex.Values.Values.True);
			}
		}

		/// <summary>
		/// The constant false
		/// </summary>
		
		class FalseConstant : Node
		{
			/// <summary>
			/// Call base class constructor with the correct number of subnodes
			/// </summary>
			
			public FalseConstant() : base(0){}
			/// <summary>
			/// Notify with the constant value.
			/// </summary>
			
			public override void Connect()
			{
				OnValueChanged(CyveDex.Values.Values.False);
			}
		}

		/// <summary>
		/// first level class for rolling mean function
		/// </summary>
		class RollingMean : Function
		{
			/// <summary>
			/// second level class for queue item
			/// </summary>
			private class QueueItem
			{
				public double value;
				public double fraction;
				public DateTime time;
			}
			
			
			private Updater.UpdateEventHandler hdlr;
			private bool connected;
			private Queue queue = new Queue();
			
			//-- running mean total value
			private double totalValue;
			private QueueItem newItem;
			private TimeSpan range;
			
			public RollingMean() : base(2)
			{
				hdlr = new Updater.UpdateEventHandler(update_proc);
			}
			
			// function to average the test result over a range
			private void update_proc()
			{
				lock(this)
				{
					if(newItem==null)
						return;

					if(queue.Count==0)
						return;

					TimeSpan tspan;
					QueueItem item;

					// top of the queue has old data
					while(true)
					{
						item = queue.Peek() as QueueItem; 
						tspan = DateTime.Now.Subtract(item.time);
						// top item has expired
						if(tspan>=range)
						{
							// remove top item
							queue.Dequeue();
							// check for the case where number of data has changed
							if(queue.Count==0)
							{
								totalValue = 0;
								Value = Values[0];
								return;
							}
							totalValue -= item.value;
						}
						else
							break;
					}

					// new item data
					TimeSpan newSpan = DateTime.Now.Subtract(newItem.time);

					// calc new item contribution (linear rolloff in time)
					double contribution = (newItem.value)*(newSpan.TotalMilliseconds/range.TotalMilliseconds);

					//calc top item which leaves queue
					double topTime = (range.TotalMilliseconds - (DateTime.Now.Subtract(item.time)).TotalMilliseconds) /range.TotalMilliseconds;
					double currTime = item.fraction - topTime;

					// old item damping (linear rolloff)
					contribution -= (item.value/item.fraction)*currTime;

					// set value as total value  + new contribution
					Value = new Double(totalValue + contribution);
				}
			}

			/// <summary>
			/// Takes the range from the second operand. When the input changes, the running item
			/// is closed and queued with its share of the range, and a new one starts. While
			/// nothing is queued the output is the input itself.
			/// </summary>
			protected override void Calculate()
			{
				lock(this)
				{
					if(!ReadRange(ref range))
						return;
					double input = Values[0].ToDouble();
					if(newItem==null || newItem.value!=input)
					{
						DateTime now = DateTime.Now;
						// An input that lasted no time has no share to queue, and its fraction
						// of 0 would be divided by in update_proc; the new input replaces it.
						if(newItem!=null && now>newItem.time)
						{
							newItem.fraction = now.Subtract(newItem.time).TotalMilliseconds/range.TotalMilliseconds;
							newItem.value *= newItem.fraction;
							newItem.time = now;
							totalValue += newItem.value;
							queue.Enqueue(newItem);
						}
						newItem = new QueueItem();
						newItem.value = input;
						newItem.time = now;
					}
					if(queue.Count==0)
						Value = Values[0];
				}
			}
			public override void Connect()
			{
        base.Connect();
				if(!connected)
				{
					Services.FastUpdater.Update += hdlr;
					connected = true;
				}
			}
			public override void Disconnect()
			{
				if(connected)
				{
					// State is cleared before unsubscribing, and the output becomes NotConnected,
					// so a later Connect starts from an empty window.
					totalValue = 0;
					queue.Clear();
					newItem = null;
					Value = CyveDex.Values.Values.NotConnected;
					Services.FastUpdater.Update -= hdlr;
					connected = false;
				}
				base.Disconnect();
			}
		}
		/// <summary>
		/// first level class for rolling sd function
		/// </summary>

		class RollingSD : Function
		{
			/// <summary>
			/// second level class for queue item
			/// </summary>
			private class QueueItem
			{
				public double value;
				public DateTime time;
			}
			
			private Updater.UpdateEventHandler hdlr;
			private double totalValue;
			private double totalSqrd;
			private Queue queue = new Queue();
			private TimeSpan range;
			private bool connected = false;
			
			public RollingSD() : base(2)
			{
				if(hdlr==null)
					hdlr = new Updater.UpdateEventHandler(update_proc);
			}
			/// <summary>
			/// Runs on each FastUpdater tick and samples the current input once per tick. The
			/// deviation therefore covers the samples taken within range, not distinct input
			/// changes.
			/// </summary>
			private void update_proc()
			{
				// Connect, Disconnect and the tick share queue and totals, so the tick takes the
				// same lock that Connect uses.
				lock(this)
				{
					if(!ReadRange(ref range))
						return;
					QueueItem newItem = new QueueItem();
					newItem.value = Values[0].ToDouble();
					newItem.time = DateTime.Now;
					// The running sum and sum of squares are kept incrementally. Each entering
					// sample is added here and each expiring one is subtracted below, so no tick
					// rescans the queue.
					totalValue += newItem.value;
					totalSqrd += Math.Pow(newItem.value,2);
					queue.Enqueue(newItem);

					while(true)
					{
						QueueItem item = queue.Peek() as QueueItem;
						// Items older than range are dropped from the front. The queue is in time
						// order, so the first young item ends the scan.
						if(DateTime.Now.Subtract(item.time)>=range)
						{
							queue.Dequeue();
							// When the queue empties, the totals are reset to exactly 0 instead of
							// subtracting, which avoids rounding residue. The output is Zero.
							if(queue.Count==0)
							{
								totalValue = 0;
								totalSqrd = 0;
								Value = CyveDex.Values.Values.Zero;
								return;
							}
							totalValue -= item.value;
							totalSqrd -= Math.Pow(item.value,2);
						}
						else
						{
							break;
						}
					}
					
					// The sample standard deviation needs at least two points because of the n-1
					// divisor. With fewer, the output is Zero.
					if(queue.Count >= 2)
					{
						// Sample SD is sqrt((n*Σx² - (Σx)²) / (n(n-1))). Example: samples 2 and 4
						// give n=2, Σx=6, Σx²=20, so (40-36)/2 = 2 and the result is about 1.414.
						double newValue = Math.Sqrt((queue.Count*totalSqrd - Math.Pow(totalValue, 2))/(queue.Count*(queue.Count - 1)));					
						// Rounding in the running totals can make the numerator slightly negative,
						// which gives NaN from Sqrt. Any NaN or infinity is published as 0.
						if(double.IsNaN(newValue) || double.IsInfinity(newValue))
							newValue = 0;
						Value = new Double(newValue);
					}
					else
					{
						Value = CyveDex.Values.Values.Zero;
					}
				}
			}
			public override void Connect()
			{
        base.Connect();
				// Totals and queue are cleared under the lock, and only on the first connect, so a
				// repeated Connect keeps the history.
				lock(this)
				{
					if(!connected)
					{
						totalValue = 0;
						totalSqrd = 0;
						queue.Clear();
						Services.FastUpdater.Update += hdlr;
						connected = true;
					}
				}
			}
			public override void Disconnect()
			{
				if(connected)
				{
					Services.FastUpdater.Update -= hdlr;
					connected = false;
				}
				base.Disconnect();
			}
			/// <summary>
			/// Input changes only update Values. The output is produced in update_proc on each
			/// tick.
			/// </summary>
			protected override void Calculate()
			{
			}
		}
		#endregion

		#region public class declaration

		/// <summary>
    /// The licence provider for this class
		/// </summary>
		
		public class LicenseProvider : System.ComponentModel.LicenseProvider
		{
			private class License : System.ComponentModel.License
			{
				private string key;
				public License(string key)
				{
					this.key = key;
				}
				public override string LicenseKey
				{
					get{ return key;}
				}
				public override void Dispose()
				{
				}
			}

			/// <summary>
			/// our version of GetLicense
			/// </summary>
			/// <param name="context">
      /// The context for which I am being called
			/// </param>
			/// <param name="type">
			/// The type for which I am being asked to provide a license
			/// </param>
			/// <param name="instance">
			/// The instance for which I am being asked to provide a license
			/// </param>
			/// <param name="allowExceptions">
			/// allow me to throw exceptions if I wish to
			/// </param>
			
			public override System.ComponentModel.License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
			{
        License lic = null;
        // With a null context no licence is built and null is returned.
        if(context!=null)
        {
          string key = null;
          if(context.UsageMode==LicenseUsageMode.Designtime)
          {
            // At design time the key is read from the registry under the type's full name. The
            // same path is read again after the licence form closes, so a key entered in the form
            // is used at once.
            RegistryKey swKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZENLETRA Dordano\\" + type.FullName);
            if(swKey!=null)
            {
              key = swKey.GetValue("RegKey") as string;
            }
            // Only the two accepted design keys skip the form. Any other value or a missing key
            // shows it.
            if(key==null || (key!="DESIGN-KEY-0001" && key!="DESIGN-KEY-0002"))
            {
              (new LicenceForm(type.FullName)).ShowDialog();
              RegistryKey swKey1 = Registry.LocalMachine.OpenSubKey("SOFTWARE\\ZENLETRA Dordano\\" + type.FullName);
              if(swKey1!=null)
              {
                key = swKey1.GetValue("RegKey") as string;
              }
            }
            // if the key we have succeeded in reading the key IS one we want to map to the run-time key
            // we trap it here and this allows us to alter the app only as described below
            if(key!=null)
            {
              // An accepted design key is replaced by the run-time key before saving, so the built
              // application carries only the run-time key.
              if(key=="DESIGN-KEY-0001" || key=="DESIGN-KEY-0002")
                key = "{RUNTIME-LICENCE-KEY-PLACEHOLDER}";
            }
            // store the run time key as the saved licence key for the application
            context.SetSavedLicenseKey(typeof(Expression),key);
          }
          // At run time the design-time branch is skipped, so the key comes only from the saved
          // licence context.
          if(key==null)
          {
            key = context.GetSavedLicenseKey(typeof(Expression),null);
          }
          if(key=="{RUNTIME-LICENCE-KEY-PLACEHOLDER}")
          {
            lic = new License("Run");
          }
          else
          {
            // An exception is thrown only at run time when the caller allows it. At design time an
            // invalid key still yields a "None" licence so the designer keeps working.
            if(allowExceptions && context.UsageMode!=LicenseUsageMode.Designtime)
              throw new LicenseException(type,instance,type.FullName + ": Invalid Licence Key - Please contact www.CyveDex.example");
            lic = new License("None");
          }
        }
				return lic;
			}
		}
		#endregion

		#region public declaration
		/// <summary>
		/// The expression to evaluate
		/// </summary>
    /// <remarks>
    /// If the expression is simply a constant then the channel will have a fixed value through it's life.
    /// If the expression contains variables eg. "OtherChannel*10" the channel will behave like an alias. This may be
    /// used to convert values from different units etc.
    /// As this channel subclasses the InfoChannel class it can also have store and mask objects.
    /// This can then be used for Assert statements and conditional logic. if the expression yields a boolean value then such a channel
    /// will have a boolean value also - try Expression:"0.05 &gt; Channel1.Value(1)" for a thresholding function.
    /// </remarks>
		[DefaultValue("")]
		[Category("Expression")]
    [Description("The expression to be evaluated.")]
		[Editor(typeof(CyveDex.Logic.Expressions.Design.ExpressionEditor),
			typeof(UITypeEditor))]
		public string Text
    {
      get 
			{
				return text;
			}
      set
			{
        if(text!=value)
				{
          text = value;
          OnPropertyChanged("Text");
				}
			}
		}
		#endregion

		#region internal declaration

		// Routine for binary or unary operators. This has a section which raises the operator's precedence according to
		// discrete brackets etc.
		// If the operator's precedence is lower than the current node then this operator's tree will be formed in the
		// parent from now on.
		private void AddUnaryOperator(UnaryOperator node)
		{
			// This climbs while the new operator binds no tighter than the parent and neither the
			// current node nor the parent has an open bracket. An open bracket stops the climb, so
			// an operator never escapes its parentheses.
			while(currentNode.Parent!=null && currentNode.NoOfBrackets==0 && (node.Precedence<=currentNode.Parent.Precedence && currentNode.Parent.NoOfBrackets==0))
				currentNode = currentNode.Parent;
			AddNode(node);
		}

		// The node becomes the current node's next operand, and then the current node itself, so
		// that its own operands follow. NoOfNodes counts the operands actually given.
		private void AddNode(Node node)
		{
			currentNode.NodeList[currentNode.NoOfNodes++] = node;
			node.Parent = currentNode;
			node.ObjectSearch += new ObjectSearchEventHandler(OnObjectSearch);
			currentNode = node;
		}

		// The binary operator climbs as a unary one does, then takes the current node's place in
		// its parent with the current node as its first operand. It becomes the current node, so
		// the next operand is its second.
		private void AddBinaryOperator(BinaryOperator node)
		{
			while(currentNode.Parent!=null && (node.Precedence<=currentNode.Parent.Precedence && currentNode.Parent.NoOfBrackets==0))
				currentNode = currentNode.Parent;
			Node parent = currentNode.Parent;
			parent.NodeList[Array.IndexOf(parent.NodeList, currentNode)] = node;
			node.Parent = parent;
			node.NodeList[node.NoOfNodes++] = currentNode;
			currentNode.Parent = node;
			currentNode = node;
		}

		/// <summary>
		/// Holds the function table that Parse builds once and every expression shares.
		/// </summary>
		private class SharedTableHolder
		{
			public static Hashtable Table;
		}

		/// <summary>
		/// A parse error replaces the whole expression with a single string constant holding the
		/// message. The channel then shows the error text as its value instead of throwing.
		/// </summary>
		private void SetError(string error)
		{
			Trace.WriteLine(error);
			rootNode.NodeList[0] = new StringConstant(error);
			for(int i=1;i<rootNode.NodeList.Length;i++)
				rootNode.NodeList[i] = null;
			// Only the first slot is kept, so any partly built branches are dropped.
			rootNode.NoOfNodes = 1;
		}

		// Connect up the expression tree building on any previous result
    /// <summary>
    /// Creates the channel logic by creating the expression tree and connecting all nodes.
    /// </summary>
		public override void Connect()
		{
      // The base channel connects first. The tree is rebuilt under the lock so a concurrent
      // Connect or Disconnect cannot see a half-built tree.
      base.Connect();
			lock(this)
			{
				// if connected required the old expression tree needs to be totally disconnected first
				if(connected)
				{
					// A second Connect must detach the old tree first. Otherwise its nodes stay
					// subscribed to channels and the updater and keep publishing into this
					// channel.
					if(rootNode!=null)
						rootNode.ValueChanged -= valueChangedEventHandler;
					rootNode.Disconnect();
				}
				// setup an initial root node as parent to the whole tree
				rootNode = new Root();
        // The parser adds nodes below currentNode, so it must start at the fresh root.
        currentNode = rootNode;
				// perform the actual text parsing and tree building
				Parse(text);
				// subscribe to changes at the root of the tree so we can notify our subscribers
				// root will be the result of the overall expression
				rootNode.Connect();
        
				// Subscribing after rootNode.Connect means the values pushed during connection are
				// not forwarded. The root value at that point is passed on explicitly below.
				rootNode.ValueChanged +=valueChangedEventHandler;
        
				// Constants and connected variables have already pushed their values during
				// Connect. This publishes that first result so the channel does not wait for the
				// next input change.
				if(rootNode.Value!=null)
					expr_OnValueChanged(0, rootNode.Value);

        // This is set last so a failed parse or connect leaves the flag as it was.
        connected = true;
      }
    }

		/// <summary>
		/// Disconnect the expression and throw the tree away so it will be rebuilt on connect.
		/// </summary>

		public override void Disconnect()
		{
			// The tree is thrown away here and Parse rebuilds it on the next Connect, so changes
			// to Text take effect only after a reconnect.
			lock(this)
			{
        if(rootNode!=null)
				{
					rootNode.ValueChanged -= valueChangedEventHandler;
					rootNode.Disconnect();
				}
        rootNode = null;
				// Subscribers see NotConnected before the base channel disconnects.
				expr_OnValueChanged(0,CyveDex.Values.Values.NotConnected);
				connected = false;
			}
			// The base disconnects outside the lock, after the tree is gone.
			base.Disconnect();
		}

		#endregion

		#region Private Declaration

	
    private string text = "";
	
		//-- flag to prevent multiple connections and flag use in Text Set
		private bool connected = false;
	
		// Event handler for value changed for the root node. This will be passed onto all classes that are
		// subscribed to this channel's value changed event.
		private Node.ValueChangedEventHandler valueChangedEventHandler;
		
		// A returned reference to the top node in the expression tree.
		private Node rootNode;

		// The node in the tree which is currently being edited.
		private Node currentNode;

		// Object creation
		private void Initialise()
		{
			// The licence is checked on every construction, so creating one at design time without
			// a valid key brings up the licence form.
			System.ComponentModel.License lic = LicenseManager.Validate(GetType(),this);
			if(lic!=null)
				lic.Dispose();
			valueChangedEventHandler = new Node.ValueChangedEventHandler(expr_OnValueChanged);
		}
		
    void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			GetObjectData(info, context);
		}

		/// <summary>
		/// Store the expression text and call the base for the rest.
		/// </summary>

		protected void GetObjectData(SerializationInfo info, StreamingContext context)
		{
      base.GetObjectData(info, context);
			info.AddValue("Text",text);
		}

		/// <summary>
		/// Deserialising constructor
		/// </summary>
    
		protected Expression(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			System.ComponentModel.License lic = LicenseManager.Validate(GetType(),this);
			if(lic!=null)
				lic.Dispose();
			try
			{
				// Older serialized data may have no Text entry. In that case the empty default is
				// kept instead of failing deserialization.
				text = info.GetString("Text");
			}
			catch(SerializationException)
			{
			}
			Initialise();
		}
		#endregion

		#region Public Declarations
    /// <summary>
    /// This method overrides the object.ToString method
    /// </summary>
    public override string ToString()
		{
			// This returns the current channel value, not the expression text.
			return Value.ToString();
		}

		/// <summary>
		/// Expression constructor. Validates the licence and prepares the handler for the expression result.
		/// </summary>
		
		public Expression()
		{
			Initialise();
    }

		/// <summary>
    /// Parse the Text property and create the expression tree.
		/// </summary>
		
		private void Parse(string text)
		{
          // use a hashtable for function recognition - for speed
      if(SharedTableHolder.Table == null)
			{
        // Names match in any case, as the summary writes them: abs(x), max(a,b,..), not.
        Hashtable tbl = new Hashtable(48, 0.5f, StringComparer.OrdinalIgnoreCase);
				// "Not" is a word-form unary operator, so it goes through AddUnaryOperator like
				// "!" and not through AddNode like the functions.
				tbl.Add("Not", 0);
				tbl.Add("Abs", 1);
				tbl.Add("Cos", 2);
				tbl.Add("Exp", 3);
				tbl.Add("Floor", 4);
				tbl.Add("Limit", 5);
				tbl.Add("Log", 6);
				tbl.Add("Max", 7);
				tbl.Add("Mean", 8);
				tbl.Add("Min", 9);
				tbl.Add("Pow", 10);
				tbl.Add("Sin", 11);
				tbl.Add("Sqrt", 12);
				tbl.Add("Tan", 13);
				tbl.Add("If", 14);
				tbl.Add("Choose", 15);
				tbl.Add("Atan", 16);
				tbl.Add("Filter", 17);
				tbl.Add("True", 18);
				tbl.Add("False", 20);
				tbl.Add("RollingMean", 22);
				tbl.Add("RollingSD", 23);
				SharedTableHolder.Table = tbl;
      }
	
			// Parse model is build a tree and then descend to the branch to depth of the branch and evaluate
			// bottom up. To do this we need to build the right tree.
			// This tree will be based on the associativity and precedence of the operators in the expression.

			// This will be the terminator for the loop, no args and no operator types
      
			int end = text.Length;

			// index into the Text string.
			int index=0;
      
			// Use a Do loop and a skip step. (Very Basic like code !!!!!!)
			do
			{
				// If we are at the end stop with an exit.
				// Remove any spaces etc.

				while(index<end && Char.IsWhiteSpace(text,index))
					index++;
				if(index==end)
					break;

				// We found an argument, therefore create a leaf node for the tree.
				if(currentNode.Precedence>0)
				{
					if(text[index]=='(')
					{
						// The bracket is counted on the node that will own its contents. The
						// operator climbs and the closing-bracket search stop at that count.
						currentNode.NoOfBrackets++;
						index++;
						continue;
					}
					switch(text[index])
					{
						case 'Π':
						case 'π':
							index++;
							AddNode(new PiConstant());
							continue;
						// In operand position + and - are unary signs. The same characters in
						// operator position, further down, are the binary add and subtract.
						case '+':
							index++;
							AddUnaryOperator(new PlusOperator());
							continue;
						case '-' :
						case '−' :
							index++;
							AddUnaryOperator(new MinusOperator());
							continue;
						case '!':
							index++;
							AddUnaryOperator(new NotOperator());
							continue;
						case '"':
							index++;
							{
								// A string runs to the next double quote, with no escape
								// character. Without a closing quote, parsing stops with an error.
								int start = index;
								int length = text.Length;
								while(index<length && text[index]!='"')
									index++;
								if(index==length)
								{
									SetError("Missing Quote" + text.Substring(index));
									return;
								}
								AddNode(new StringConstant(text.Substring(start,index-start)));
								index++;
							}
							continue;
						
						case '∞' :
							index++;
							AddNode(new InfinityConstant());
							continue;
						// The √ sign creates the sqrt function node directly, so √(x) and Sqrt(x)
						// build the same node.
						case '√':
							index++;
							AddNode(new SqrtFunction());
							continue;
						default:
							// A number starts with a digit and then takes letters, digits and
							// dots. The whole run is handed to Double, so a form such as 1e5 stays
							// one token; a run that is no number, such as 2x, is an error.
							if(Char.IsDigit(text,index))
							{
								int start = index;
								int length = text.Length;
								while(index<length && (Char.IsLetterOrDigit(text,index) || text[index]=='.'))
									index++;
								string token = text.Substring(start,index-start);
								double number;
								if(!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
								{
									SetError("Unrecognised Number:" + token);
									return;
								}
								AddNode(new NumericConstant(token));
							}
							else
							{
								// A name that is not in the function table becomes a variable,
								// resolved against the channels when the tree connects.
								string name = get_name(text, ref index);

                if(name!=null)
                {
                  object entry = SharedTableHolder.Table[name];
                  if(entry!=null)
                  {
                    switch((int)entry)
                    {
                      case 0:
                        AddUnaryOperator(new NotOperator());
                        continue;
                      case 1:
                        AddNode(new AbsFunction());
                        continue;
                      case 2:
                        AddNode(new CosFunction());
                        continue;
                      case 3:
                        AddNode(new ExpFunction());
                        continue;
                      case 4:
                        AddNode(new FloorFunction());
                        continue;
                      case 5:
                        AddNode(new LimitFunction());
                        continue;
                      case 6:
                        AddNode(new LogFunction());
                        continue;
                      case 7:
                        AddNode(new MaxFunction());
                        continue;
                      case 8:
                        AddNode(new MeanFunction());
                        continue;
                      case 9:
                        AddNode(new MinFunction());
                        continue;
                      case 10:
                        AddNode(new PowFunction());
                        continue;
                      case 11:
                        AddNode(new SinFunction());
                        continue;
                      case 12:
                        AddNode(new SqrtFunction());
                        continue;
                      case 13:
                        AddNode(new TanFunction());
                        continue;
                      case 14:
                        AddNode(new IfFunction());
                        continue;
                      case 15:
                        AddNode(new ChooseFunction());
                        continue;
                      case 16:
                        AddNode(new AtanFunction());
                        continue;
                      case 17:
                        AddNode(new FilterFunction());
                        continue;
                      case 18:
                      case 19:
                        AddNode(new TrueConstant());
                        continue;
                      case 20:
                      case 21:
                        AddNode(new FalseConstant());
                        continue;
                      case 22:
                        AddNode(new RollingMean());
                        continue;
                      case 23:
                        AddNode(new RollingSD());
                        continue;
                    }
                  }
                }
  							Variable v = new Variable();
								v.VariableName = name;
								AddNode(v);
							}
							continue;
					}
				}
				else
				if(text[index]==')')
				{
					// On a closing bracket, the parser climbs to the node whose parent owns an
					// open bracket. Reaching the root first means there was no matching opening
					// bracket.
					while(currentNode.Parent !=null && currentNode.Parent.NoOfBrackets==0)
						currentNode = currentNode.Parent;
					if(currentNode.Parent==null)
					{
						SetError("Too many closing brackets:" + text.Substring(index));
						return;
					}
					// Precedence 0 marks the bracketed group as complete. Later operators then
					// take it as a finished operand, and the next token is read in operator
					// position.
					currentNode.Precedence = 0;
					currentNode.Parent.NoOfBrackets--;
					index++;
				}
				else
				if(text[index]==',')
				{
					// A comma climbs to the nearest function node (precedence 255) that still has
					// an open bracket. Commas are only valid inside a function's argument list.
					while(currentNode.Parent !=null && (currentNode.Precedence != 255 || currentNode.NoOfBrackets==0))
						currentNode = currentNode.Parent;
					if(currentNode.Parent==null)
					{
						SetError("No matching function" + text.Substring(index));
						return;
					}
					// Each function has a fixed slot count, such as 10 for max, min, mean and
					// choose. A comma beyond the last slot is a parse error.
					if(currentNode.NoOfNodes>=currentNode.NodeList.Length)
					{
						SetError("Too many parameters:" + text.Substring(index));
						return;
					}
					index++;
				}
				else
				{
					switch(text[index])
					{
						case '*' :
						case '×' :
							index++;
							AddBinaryOperator(new TimesOperator());
							continue;
						case '+':
							index++;
							AddBinaryOperator(new AddOperator());
							continue;
						case '-' :
						case '−' :
							index++;
							AddBinaryOperator(new SubtractOperator());
							continue;
						case '/':
						case '÷':
							index++;
							AddBinaryOperator(new DivideOperator());
							continue;
						// must do >=, <= before < >
						case '<' :
							index++;
							if(index<end && text[index]=='=')
							{
								index++;
								AddBinaryOperator(new LessThanOrEqualToOperator());
							}
							else if(index<end && text[index]=='>')
							{
								index++;
								AddBinaryOperator(new NotEqualToOperator());
							}
							else
								AddBinaryOperator(new LessThanOperator());
							continue;
						case'>' :
							index++;
							if(index<end && text[index]=='=')
							{
								index++;
								AddBinaryOperator(new MoreThanOrEqualToOperator());
							}
							else
								AddBinaryOperator(new MoreThanOperator());
							continue;
						// A single or a double = is the equality test.
						case '=' :
							index++;
							if(index<end && text[index]=='=')
								index++;
							AddBinaryOperator(new EqualToOperator());
							continue;
						case '≤' :
							index++;
							AddBinaryOperator(new LessThanOrEqualToOperator());
							continue;
						case '≥':
							index++;
							AddBinaryOperator(new MoreThanOrEqualToOperator());
							continue;
						case '≠':
							index++;
							AddBinaryOperator(new NotEqualToOperator());
							continue;
					  // In operator position, any other token must be a word operator (And, Or,
					  // Xor). Anything else ends parsing with an error naming the token.
					  default:
							string name = get_name(text, ref index);
						  switch(name.ToLowerInvariant())
							{
								case "and":
									AddBinaryOperator(new AndOperator());
									continue;
								case "or":
									AddBinaryOperator(new OrOperator());
									continue;
								case "xor":
									AddBinaryOperator(new XorOperator());
									continue;
								case "<>":
									AddBinaryOperator(new NotEqualToOperator());
									continue;
								case "<=":
									AddBinaryOperator(new LessThanOrEqualToOperator());
									continue;
								case ">=":
									AddBinaryOperator(new MoreThanOrEqualToOperator());
									continue;
							}
							SetError("Unrecognised Operator:" + name);
							return;
					}
				}
			} while(index<end);

			// Opening brackets that were never closed leave a count on the node that owns them, the
			// current node or one of its parents, which is reported once the whole text has been read.
			while(currentNode.Parent!=null && currentNode.NoOfBrackets==0)
				currentNode = currentNode.Parent;
			if(currentNode.NoOfBrackets>0)
			{
				SetError("Missing closing bracket");
				return;
			}
		}
		
		/// <summary>
		/// This returns an empty string when the current character is not a letter, and in that
		/// case index does not advance. Names may contain letters, digits and underscores but no
		/// dots.
		/// </summary>
		private string get_name(string text, ref int index)
		{
			if(!Char.IsLetter(text,index))
				return "";
			int start = index;
			int length = text.Length;
			while(index<length && (Char.IsLetterOrDigit(text,index) || text[index]=='_'))
				index++;
			return text.Substring(start,index-start);
		}

		bool is_variable(string text, ref int index, out string name)
		{
			if(!Char.IsLetter(text,index))
			{
				name = "";
				return false;
			}
			int start = index;
			int length = text.Length;
			while(index<length && (Char.IsLetterOrDigit(text,index) || text[index]=='_' || text[index]=='.'))
				index++;
			name= text.Substring(start,index-start);
			return true;
		}

		bool is_constant(string text, ref int index, out string name)
		{
			int start = index;
			int length = text.Length;
			while(index<length && (Char.IsDigit(text,index) || text[index]=='.'))
				index++;
			name= text.Substring(start,index-start);
			return true;
		}

		void AddFunction(string functionName)
		{
			AddOperator n = new AddOperator();

			AddNode(n);
		}
		#endregion
		
		/// <summary>
		/// The root result becomes this channel's value, which is how the formula result is
		/// published to subscribers.
		/// </summary>
		private void expr_OnValueChanged(int index,Value newVal)
		{
			Value = newVal;
		}
	}
}
