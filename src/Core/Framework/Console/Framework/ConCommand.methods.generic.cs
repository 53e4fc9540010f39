/*
 * Typed commands for one to four parameters. Each Init override runs the base Init and then stores
 * a converter and default value for each parameter position in its own field. Execute checks the
 * count and converts positions from left to right. It stops at the first failure, so the handler
 * runs only when every argument has converted.
 */
using System;

public class ConCommand<TArg> : ConCommandMethod<Action<TArg>>
{
	/// <summary>
	/// Filled during construction, through the Init call in the base constructor.
	/// </summary>
	ConverterInfo<TArg> m_converter0;

	protected override void Init(in CommandDescriptor desc, out CommandArgumentsDescriptor argsInfo)
	{
		base.Init(desc, out argsInfo);
		GetConverter(argsInfo, 0, out m_converter0);
	}

	public override void Execute(in CommandArgs args)
	{
		// Example: for (int n = 1), no argument gives n = 1 from the default, "5" gives 5, and "x"
		// logs an error and skips the call.
		if (Validate(args) && Convert(m_converter0, args, 0, out TArg c0))
			m_handler(c0);
	}
}

public class ConCommand<TArg1, TArg2> : ConCommandMethod<Action<TArg1, TArg2>>
{
	ConverterInfo<TArg1> m_converter0;
	ConverterInfo<TArg2> m_converter1;

	protected override void Init(in CommandDescriptor desc, out CommandArgumentsDescriptor argsInfo)
	{
		base.Init(in desc, out argsInfo);
		GetConverter<TArg1>(in argsInfo, 0, out m_converter0);
		GetConverter<TArg2>(in argsInfo, 1, out m_converter1);
	}

	public override void Execute(in CommandArgs args)
	{
		// Example: for (int a, int b = 7) with the single argument "3", the call is handler(3, 7).
		if(Validate(args) &&
		   Convert(m_converter0, args, 0, out TArg1 c0) &&
		   Convert(m_converter1, args, 1, out TArg2 c1))
			m_handler(c0, c1);
	}
}

public class ConCommand<TArg1, TArg2, TArg3> : ConCommandMethod<Action<TArg1, TArg2, TArg3>>
{
	ConverterInfo<TArg1> m_converter0;
	ConverterInfo<TArg2> m_converter1;
	ConverterInfo<TArg3> m_converter2;

	protected override void Init(in CommandDescriptor desc, out CommandArgumentsDescriptor argsInfo)
	{
		base.Init(in desc, out argsInfo);
		GetConverter<TArg1>(in argsInfo, 0, out m_converter0);
		GetConverter<TArg2>(in argsInfo, 1, out m_converter1);
		GetConverter<TArg3>(in argsInfo, 2, out m_converter2);
	}

	public override void Execute(in CommandArgs args)
	{
		// If the second argument fails, the third is never converted, and only one error is
		// logged.
		if(Validate(args) &&
			Convert(m_converter0, args, 0, out TArg1 c0) &&
			Convert(m_converter1, args, 1, out TArg2 c1) &&
			Convert(m_converter2, args, 2, out TArg3 c2))
			m_handler(c0, c1, c2);
	}
}

public class ConCommand<TArg1, TArg2, TArg3, TArg4> : ConCommandMethod<Action<TArg1, TArg2, TArg3, TArg4>>
{
	ConverterInfo<TArg1> m_converter0;
	ConverterInfo<TArg2> m_converter1;
	ConverterInfo<TArg3> m_converter2;
	ConverterInfo<TArg4> m_converter3;

	protected override void Init(in CommandDescriptor desc, out CommandArgumentsDescriptor argsInfo)
	{
		base.Init(in desc, out argsInfo);
		GetConverter<TArg1>(in argsInfo, 0, out m_converter0);
		GetConverter<TArg2>(in argsInfo, 1, out m_converter1);
		GetConverter<TArg3>(in argsInfo, 2, out m_converter2);
		GetConverter<TArg4>(in argsInfo, 3, out m_converter3);
	}

	public override void Execute(in CommandArgs args)
	{
		// Positions 0 to 3 map to TArg1 to TArg4 in order, matching the indices the Init override
		// used.
		if( Validate(args) && Convert(m_converter0, args, 0, out TArg1 c0) &&
			Convert(m_converter1, args, 1, out TArg2 c1) &&
			Convert(m_converter2, args, 2, out TArg3 c2) &&
			Convert(m_converter3, args, 3, out TArg4 c3))
			m_handler(c0, c1, c2, c3);
	}
}
