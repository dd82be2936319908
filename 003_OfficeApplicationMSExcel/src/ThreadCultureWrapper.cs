/*
 * Temporarily switches the current thread's culture and puts it back on dispose. Each thread has a
 * stack of the cultures it replaced, held in a static dictionary guarded by one lock, so wrappers
 * can nest. The constructor pushes the thread's culture and then applies the new one. Dispose pops
 * the top entry and reapplies it, so nested wrappers must be disposed innermost first.
 */
namespace OfficeApplication.MSExcel
{
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Threading;

  public class ThreadCultureWrapper : IDisposable
  {
    private static readonly CultureInfo usCulture = new CultureInfo("en-US");

    private static readonly Dictionary<Thread, Stack<CultureInfo>> temporaryCultures = new Dictionary<Thread, Stack<CultureInfo>>();

    private static readonly object lockObject = new object();

    private Thread thread;

    public ThreadCultureWrapper(CultureInfo temporaryCultureToUse)
    {
      if (temporaryCultureToUse == null)
      {
        throw new ArgumentNullException("temporaryCultureToUse");
      }

      // Kept so that Dispose restores the culture of the thread that created the wrapper, even
      // when Dispose is called from another thread.
      this.thread = Thread.CurrentThread;
      AddThreadCultureToStack(this.thread);
      this.thread.CurrentCulture = temporaryCultureToUse;
    }

    public static CultureInfo UsCulture
    {
      get { return usCulture; }
    }

    public CultureInfo OriginalCultureInfo
    {
      get
      {
        Stack<CultureInfo> stack = GetStackForThread(Thread.CurrentThread);
        if (stack == null || stack.Count < 1)
        {
          return Thread.CurrentThread.CurrentCulture;
        }

        // Stack.ToArray returns items in pop order, so index 0 is the most recently saved culture,
        // not the oldest.
        return stack.ToArray()[0];
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (!disposing || this.thread == null)
      {
        return;
      }

      lock (lockObject)
      {
        // Example: the thread runs de-DE. A wrapper for en-US pushes de-DE, and a nested wrapper
        // for fr-FR pushes en-US. Disposing the inner wrapper pops en-US; disposing the outer one
        // pops de-DE and removes the now empty entry.
        Stack<CultureInfo> cultures = temporaryCultures[this.thread];
        CultureInfo original = cultures.Pop();
        this.thread.CurrentCulture = original;

        if (cultures.Count == 0)
        {
          temporaryCultures.Remove(this.thread);
        }

        this.thread = null;
      }
    }

    private static void AddThreadCultureToStack(Thread thread)
    {
      lock (lockObject)
      {
        GetStackForThread(thread).Push(Thread.CurrentThread.CurrentCulture);
      }
    }

    private static Stack<CultureInfo> GetStackForThread(Thread thread)
    {
      lock (lockObject)
      {
        if (!temporaryCultures.ContainsKey(thread))
        {
          temporaryCultures.Add(thread, new Stack<CultureInfo>());
        }

        return temporaryCultures[thread];
      }
    }
  }
}
