using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Threading;
using Serilog;

namespace Dalrotix.Common.Logging;

/// <summary>
/// Logs each distinct event <b>cause</b> once, and rolls up the repeats into a per-cause count.
/// <para>
/// "Filter by error type" is the wrong key: it still lets one bug write one log line per affected
/// URL. Keying on the cause collapses those repeats while leaving every other cause visible - and
/// crucially still leaves <i>that</i> cause visible if a second, different bug produces the same
/// template, because the exception type and the throw site are part of the key.
/// </para>
/// <para>
/// Exactly one suppressed line is emitted per cause (and only once <see cref="LogSuppressedCounts"/>
/// is called), so a log that briefly contains "here is the wrong thing" still self-corrects into
/// "here is how common it actually is".
/// </para>
/// </summary>
public sealed class RepeatedEventLog
{
	public const string SuppressedTemplate =
		"{SuppressedTemplate} was logged once and occurred {SuppressedCount} more times ({SuppressedExceptionType} at {SuppressedExceptionSite}, cause {SuppressedCause})";

	readonly bool _suppress;

	/// <summary>The real event. Stateless - it suppresses nothing and counts nothing.</summary>
	public static RepeatedEventLog None { get; } = new(suppress: false);

	public RepeatedEventLog()
		: this(suppress: true) { }

	/// <summary>
	/// One instance for an event source, so colleagues' crawls in the same process do not pool their
	/// counts or suppress each other's first occurrence.
	/// </summary>
	public static RepeatedEventLog For(object scope)
	{
		ArgumentNullException.ThrowIfNull(scope);
		return ByScope.GetValue(scope, _ => new RepeatedEventLog());
	}

	/// <returns>true when this cause has not been logged before and should be logged now</returns>
	public bool ShouldLog(Serilog.ILogger logger, string template, Exception? exception = null, string? detail = null)
	{
		ArgumentNullException.ThrowIfNull(logger);
		ArgumentNullException.ThrowIfNull(template);

		if (!_suppress)
		{
			return true;
		}

		var cause = new Cause(template, exception?.GetType().FullName, ThrowSite(exception), detail);
		var counter = _causes.GetOrAdd(cause, static (_, l) => new Counter(l), logger);

		return Interlocked.Increment(ref counter.Occurrences) == 1;
	}

	/// <summary>
	/// How many further times this cause has been seen after its first log line, for the moment the
	/// caller has decided to log again (the caller decides, because it needs its own reporting
	/// couplings - GetExceptionObject, NotifyIssue - for the first occurrence, which we cannot know at
	/// the point of a <i>suppressed</i> occurrence).
	/// </summary>
	public long SuppressedCount(string template, Exception? exception = null, string? detail = null)
	{
		var cause = new Cause(template, exception?.GetType().FullName, ThrowSite(exception), detail);
		return _causes.TryGetValue(cause, out var counter)
			? Math.Max(0, Interlocked.Read(ref counter.Occurrences) - 1)
			: 0;
	}

	/// <summary>
	/// Emits one line per cause seen since the last call, so the suppressed tail is never lost - it
	/// just stops being repeated on every line in between. Call periodically (e.g. end of crawl).
	/// </summary>
	public void LogSuppressedCounts()
	{
		foreach (var (cause, counter) in _causes)
		{
			var suppressed = counter.TakeUnreported();
			if (suppressed <= 0)
			{
				continue;
			}

			counter.Logger.Information(
				SuppressedTemplate,
				cause.Template,
				suppressed,
				cause.ExceptionType ?? "-",
				cause.ExceptionSite ?? "-",
				cause.Detail ?? "-");
		}
	}

	static readonly ConditionalWeakTable<object, RepeatedEventLog> ByScope = [];

	readonly ConcurrentDictionary<Cause, Counter> _causes = [];

	RepeatedEventLog(bool suppress) => _suppress = suppress;

	/// <summary>
	/// Identified by the <i>template</i> (the stable, structured event) rather than the rendered
	/// message, and by the exception type/throw site, so the same message from two unrelated causes
	/// is two causes - and a genuinely new bug is never hidden behind an old one it looks like.
	/// </summary>
	readonly record struct Cause(string Template, string? ExceptionType, string? ExceptionSite, string? Detail);

	sealed class Counter(Serilog.ILogger logger)
	{
		public readonly Serilog.ILogger Logger = logger;
		public long Occurrences;
		long _reported;

		/// <summary>Occurrences since the last call that did not log a line of their own.</summary>
		public long TakeUnreported()
		{
			while (true)
			{
				var reported = Interlocked.Read(ref _reported);
				var total = Math.Max(0, Interlocked.Read(ref Occurrences) - 1); // the first one logged a line
				if (total <= reported)
				{
					return 0;
				}

				if (Interlocked.CompareExchange(ref _reported, total, reported) == reported)
				{
					return total - reported;
				}
			}
		}
	}

	/// <summary>
	/// The innermost frame that is ours - that is the code which actually threw, which is the
	/// identity of the bug. Falling back to the first frame keeps third-party exceptions keyable.
	/// </summary>
	static string? ThrowSite(Exception? exception)
	{
		if (exception is null)
		{
			return null;
		}

		StackFrame[] frames;
		try
		{
			frames = new StackTrace(exception, fNeedFileInfo: false).GetFrames();
		}
		catch
		{
			return null;
		}

		string? firstFrame = null;
		foreach (var frame in frames)
		{
			var method = frame.GetMethod();
			if (method is null)
			{
				continue;
			}

			var name = method.DeclaringType is { } declaringType ? $"{declaringType.FullName}.{method.Name}" : method.Name;
			if (name.StartsWith("Dalrotix.", StringComparison.Ordinal))
			{
				return name;
			}

			firstFrame ??= name;
		}

		return firstFrame;
	}
}
