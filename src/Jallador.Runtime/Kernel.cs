using System;
using System.ComponentModel;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using Jallador.Util;
using Jallador.Sdk;

namespace Jallador.Runtime
{
    /// <summary>
    /// Drives the main cycle: render when a rendering is requested, then run the command queue,
    /// count the cycle and keep the time (T, dT).
    /// </summary>
    public static class Kernel
    {
        private static CommandQueue s_commandQueue = new CommandQueue();

        public static CommandQueue CommandQueue
        {
            get { return s_commandQueue; }
        }

        /// <summary>
        /// The main-loop command queue (the same as <see cref="CommandQueue"/>).
        /// </summary>
        public static CommandQueue CQ
        {
            get { return s_commandQueue; }
        }

        /// <summary>
        /// Raised in each cycle before and after the command queue is processed.
        /// </summary>
        public static event EventHandler PreCQ;
        public static event EventHandler PostCQ;

        /// <summary>
        /// Volatile so that the background thread's loop sees the false written by Stop from
        /// another thread.
        /// </summary>
        private static volatile bool s_running;
        private static EventTable s_eventTable = new EventTable();
        private static EventQueue s_eventQueue = new EventQueue(s_eventTable);

        /// <summary>
        /// The event queue: observes event sources, keeps <see cref="EventTable"/> and hands events on.
        /// </summary>
        public static EventQueue EQ
        {
            get { return s_eventQueue; }
        }

        /// <summary>
        /// Which keys and buttons are held, per sender, from the begin and end events of <see cref="EQ"/>.
        /// </summary>
        public static EventTable EventTable
        {
            get { return s_eventTable; }
        }


        /// <summary>
        /// Starts the cycle without a render form: with a message loop, on Application.Idle of
        /// the caller's own Application.Run; without, on a background thread.
        /// </summary>
        public static void Start(bool withMessageLoop)
        {
            // Set before subscribing or starting the thread, so the first loop test does not end
            // the loop at once.
            s_running = true;
            if (withMessageLoop)
            {
                Application.Idle += new EventHandler(OnApplicationIdle);
                return;
            }
            // Loops until Stop. It is a background thread, so it does not keep the process alive
            // once the foreground threads end.
            new Thread(() => { while (s_running) Cycle(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Stops the cycle.
        /// </summary>
        public static void Stop()
        {
            s_running = false;
            // Removing a new delegate works because delegates to the same static method compare
            // equal. If the handler was never added, nothing changes.
            Application.Idle -= new EventHandler(OnApplicationIdle);
        }


        public static void Run()
        {
            Application.Idle += new EventHandler(OnApplicationIdle);

            // start Windows-Application-Main-Message loop
            Application.Run();
            return;
        }

		/// <summary>
		/// Rendering only happens after the form raises RenderingRequired. The cast throws if the
		/// render form is not a Form.
		/// </summary>
		public static void Run(IRenderForm main)
		{
			s_renderForm = main;
            Application.Idle += new EventHandler(OnApplicationIdle);
            s_renderForm.RenderingRequired += new EventHandler(RenderFormOnRenderingRequired);


            // start Windows-Application-Main-Message loop
            Application.Run((Form)s_renderForm);
            return;
        }

		

		public static IRenderForm RenderForm
		{
			get { return s_renderForm; }
		}
	
		private static IRenderForm s_renderForm;


        public static bool NeedProcessing
        {
            get { return s_needProcessing; }
            set { s_needProcessing = value; }
        }
        static bool s_needProcessing = false;

        private static void RenderFormOnRenderingRequired(object sender, EventArgs e)
        {
            NeedProcessing = true;
        }


        public static event EventHandler OnRendering;


		private static void OnApplicationIdle(object sender, EventArgs e)
		{	
			// DO NOT RETURN IMMEDIATELY, OTHERWISE THE VIDEO RENDERING VIEW ANTI-ALIASING 
			// WILL BREAK !!!

#pragma warning disable 168
            while (AppStillIdle)
                Cycle();

            // NEVER DO RENDERING HERE !!!! -> due to OnPaint() call in the
            //	subclassed Video-Window, also FAR from every time, just for
            //	some synchronization issues .. 

#pragma warning disable 168

            return;
		}

        private static void Cycle()
        {
                // Renders only on request. Otherwise it sleeps 10 ms so the loop does not spin.
                // The command queue runs in every cycle either way.
                if (NeedProcessing)
                {
                    // invoke rendering
                    NeedProcessing = false;
                    if (OnRendering != null)
                    {
                        // call pre rendering on Form
                        if (s_renderForm != null) s_renderForm.PreRender();

						// do the rendering
                        OnRendering(null, EventArgs.Empty);
                        
                        // call post rendering on Form
                        if (s_renderForm != null) s_renderForm.PostRender();
                    }

					
                    // Time is only updated on rendered cycles, so dT spans from one rendering to
                    // the next, sleeping cycles included. Renderings at 1.00 s and 1.05 s give dT
                    // = 0.05.
                    UpdateTime();
                }
                else
                    Thread.Sleep(10);

                // exec all commands
                if (PreCQ != null) PreCQ(null, EventArgs.Empty);
                CommandQueue.ProcessCommands();
                if (PostCQ != null) PostCQ(null, EventArgs.Empty);

                s_cycles++;
        }




		private struct Message
		{
            public IntPtr hWnd;
            public int msg;
            public IntPtr wParam;
            public IntPtr lParam;
            public uint time;
            public Point p;
		}

        [DllImport("User32.dll", CharSet = CharSet.Auto)]
        [SuppressUnmanagedCodeSecurity]
        static extern bool PeekMessage(out Message msg, IntPtr hWnd, uint messageFilterMin, uint messageFilterMax, uint flags);



		/// <summary>
		/// Return whether no windows messages are currently pending. Idle loop
		/// processing will commence when this returns true. Uses the PeekMessage API
		/// rather than the message count property.
		/// </summary>
		private static bool AppStillIdle
		{
            get
            {
                Message msg;
                // Flags 0 leaves the message in the queue. A zero hWnd and a 0..0 filter look at
                // any message of this thread.
                return !PeekMessage(out msg, IntPtr.Zero, 0, 0, 0);
            }
        }

        public static long Cycles
        {
            get { return s_cycles; }
            set { s_cycles = value; }
        }
        static long s_cycles = 0;


        public static double dT { get { return s_dt; } }
        /// <summary>
        /// This is the dT seen until the first rendered cycle.
        /// </summary>
        static double s_dt = 0.01; // said to be nominal 1 % in the first time step

        public static double T { get { return s_T; } }
        static double s_T = 0.000;


        static HighPerfTimer s_timer = new HighPerfTimer();

		
        private static void UpdateTime()
        {
            // Seconds since the timer was started in the static constructor.
            double T = s_timer.DurationRunning;
            s_dt = T - s_T;
            s_T = T;
        }


		/// <summary>
		/// T counts from the first use of Kernel. The Execute methods run once, at that point.
		/// </summary>
		static Kernel()
		{
			s_timer.Start();
			JalladorExtensibility.RunExecuteMethods();
		}
    }
}

namespace Jallador.Util
{
    /// <summary>
    /// performance critical timer more precise than using Win32 timeGetTime API..
    /// </summary>
    public class HighPerfTimer
    {
        private long m_startTime, m_stopTime;
        private long m_freq;
        private bool m_running;

        // Use this extern to measure intervals
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);

        // Use this extern to find out the clock frequency
        [DllImport("Kernel32.dll")]
        private static extern bool QueryPerformanceFrequency(out long lpFrequency);

        public HighPerfTimer()
        {
            m_startTime = m_stopTime = 0;
            m_freq = 0;

            // get high performance frequency using kernel API..
            if (QueryPerformanceFrequency(out m_freq) == false)
            {
                // high-performance counter not supported
                throw new Win32Exception();
            }
        }

        public long Start()
        {
            // Start the timer
            m_running = true;
            QueryPerformanceCounter(out m_startTime);
            return m_startTime;
        }

        public long Stop()
        {
            // Stop the timer
            QueryPerformanceCounter(out m_stopTime);
            m_running = false;
            return m_stopTime;
        }

        public double Duration
        {
            // Only meaningful after Start and then Stop. Ticks divided by frequency gives seconds:
            // 3,000,000 ticks at 10,000,000 Hz is 0.3 s.
            get { return (double)(m_stopTime - m_startTime) / (double)m_freq; }
        }

        public double DurationRunning
        {
            get
            {
                long stopTime;
                QueryPerformanceCounter(out stopTime);
                // Reads the counter now without stopping the timer.
                return (double)(stopTime - m_startTime) / (double)m_freq;
            }
        }

        public long Frequency
        {
            get { QueryPerformanceFrequency(out m_freq); return m_freq; }
        }

        public bool IsRunning
        {
            get { return m_running; }
        }
    }

}
