using System;
using System.Collections;

using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace LANTATEC
{
  /// <summary> Exception thrown when the source document is not a valid Microsoft Office document.
  /// </summary>
  public class ProcessException : System.Exception
  {
    public ProcessException(string s)
      : base(s)
    {
    }
  }

  /// <summary> Exception thrown when a timeout has occured.
  /// </summary>
  public class TimeOutException : System.Exception
  {
    public TimeOutException(string s)
      : base(s)
    {
    }
  }

  /// <summary> Exception thrown when the document is password protected.
  /// </summary>
  public class PasswordProtectedException : System.Exception
  {
    public PasswordProtectedException(string s)
      : base(s)
    {
    }
  }

  /// <summary> Exception thrown when a Microsoft Office application could not be started.
  /// </summary>
  public class NoMSOfficeException : System.Exception
  {
    public NoMSOfficeException(string s)
      : base(s)
    {
    }
  }

  /// <summary> Exception thrown when OpenOffice could not be started.
  /// </summary>
  public class NoOpenOfficeException : System.Exception
  {
    public NoOpenOfficeException(string s)
      : base(s)
    {
    }
  }

  /// <summary> Terminate process after a certain amount of time.
  ///  http://www.codeproject.com/KB/cs/timerxp.aspx
  /// </summary>

  // http://www.codeproject.com/KB/cs/timerxp.aspx

  public class TerminationTimer
  {
    /// <summary>
    /// Shared by all instances: each constructor replaces it, and a null table, or one that is not
    /// the instance's own, makes Kill do nothing.
    /// </summary>
    static Hashtable processes;
    /// <summary> The table this instance's constructor made. </summary>
    Hashtable table;
    /// <summary> Held so that the timer is not collected while it runs; Kill stops it. </summary>
    Timer timer;

    /// <summary>
    /// The timer fires at once with due time 0, so the first call only sets enabled; the next call,
    /// one period later, kills the process.
    /// </summary>
    void TimeoutCallback(object  o)
    {
      try
      {
        if (enabled)
        {
          // Kill the process.
          Kill();
        }
        else
          // If the monitor document opening process is running then wait until timeout.
          enabled = true;
      }
      catch (Exception e)
      {
        // Thrown on a timer thread, where no caller can catch it.
        throw new TimeOutException("timeout");
      }
    }

    bool enabled { get; set; }
    public bool killed { get; set; }
    /// <summary>
    /// Static so the static SetProcess can set it for the instance that later kills it; -1 means no
    /// process.
    /// </summary>
    public static int pid { get; set; }

    public bool isWord { get; set; }
    public bool isExcel { get; set; }
    public bool isPowerPoint { get; set; }
    public bool isVisio { get; set; }
    public bool isPublisher { get; set; }
    public bool isProject { get; set; }
    public bool isOpenOffice { get; set; }
    
    public TerminationTimer()
    {
      // Replaces the static table, so only one timer is meant to be active at a time.
      processes = new Hashtable();
      table = processes;
      killed = false;
      pid = -1;
    }

    /// <summary>
    /// The finalizer kills the tracked process too, so a timer collected before the process ends
    /// still stops it.
    /// </summary>
    ~TerminationTimer()
    {
      // make sure.
      Kill();
    }

    [DllImport("user32.dll")]
    static extern int GetWindowThreadProcessId(int hWnd, out int lpdwProcessId);

    /// <summary>
    /// Finds the process that owns the given window handle.
    /// </summary>
    public static void SetProcess(int hwnd)
    {
      int processId;
      GetWindowThreadProcessId(hwnd, out processId);
      pid = processId;
      LorlaNiaLib.LogToDebugWindow("Process " + pid.ToString() + " ...", 0);
    }

    /// <summary>
    /// Takes the single process of that name that Init did not record; if two are new, which one is
    /// ambiguous, so tracking is dropped and Kill will do nothing.
    /// </summary>
    public static void SetProcess(string name)
    {
      Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName(name);

      bool found = false;
      //iterate to retrieve process by name    
      foreach (Process proc in processes_by_name)
      {
        // Throws if Init or the constructor has not created the table, or after a kill has set it
        // to null.
        if (!processes.ContainsKey(proc.Id))
        {
          if (!found)
          {
            pid = proc.Id;
            found = true;
          }
          else // more than one?
          {
            LorlaNiaLib.LogToDebugWindow("Process " + name + " not clearly...", 0);
            pid = -1;
            processes = null;
            return;
          }
        }
      }
    }
    /// <summary> Terminate the application if it is still running. </summary>
    public void Kill()
    {
      try
      {
      if (timer != null)
        timer.Dispose();
      // A newer instance's process is not this instance's to kill.
      if (processes != table)
        return;

      // pid <= 0 means no unambiguous process was found.
      if (pid > 0)
      {
        Process p = Process.GetProcessById(pid);
        if (!p.HasExited)
        {
          p.Kill();
          // Waits at most 5000 ms for the process to exit.
          p.WaitForExit(5000);
          killed = true;
        }
        p.Dispose();
      }
      // Set to null so later calls, including the finalizer's, kill nothing again.
      processes = null;
      }
      catch (Exception e)
      {
        LorlaNiaLib.LogToDebugWindow("Kill failed: " + e.Message, 0);
        // The process has gone, so later calls must not kill another one that takes its id.
        processes = null;
      }
    }

    /// <summary> Store pids of MS Office processes before running timer. </summary>
    public void Init()
    {
      if (isWord)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("winword");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          // Keyed by process id; a name repeated in more than one flag would add an id twice and
          // throw.
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isExcel)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("excel");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isPowerPoint)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("powerpnt");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isVisio)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("visio");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isPublisher)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("mspub");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isProject)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("winproj");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
      if (isOpenOffice)
      {
        int i = 0;
        Process[] processes_by_name = System.Diagnostics.Process.GetProcessesByName("soffice.bin");
        //iterate to retrieve process
        foreach (Process proc in processes_by_name)
        {
          processes.Add(proc.Id, i);
          i++;
        }
      }
    }

    public void Run(int timeout)
    {
      // -1 disables the timer.
      if (timeout == -1)
        return;

      LorlaNiaLib.LogToDebugWindow("Running timer", 0);
      // Minimum value is 10 seconds.
      int ms = Math.Max(timeout, 10) * 1000;
      // Create an auto-resetting timer.
      timer = new Timer(TimeoutCallback,
                       null, // no state info.
                       0,    // start counting now.
                       ms);  // timeout in ms.
    }
  }
}
