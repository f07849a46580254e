using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Telveza.Utilities;
using Telveza.Visual;
using Telveza.Interface;
using Telveza.Audio;
using Telveza.Gameplay;

namespace Telveza.Application
{
    /// <summary>
    /// The ApplicationMgr is the central hub of communication within the
    /// Telveza engine. 
    /// </summary>
    public class ApplicationMgr
    {
        // The foundation assembly
        private Assembly foundationAssembly;

        // The engine assembly
        private Assembly engineAssembly;

        // The optionally loaded script assembly
        private Assembly scriptAssembly;

        // Readonly list of assemblies
        private List<Assembly> assemblies;

        // This is true when the program is running in editor mode
        private bool editorMode;

        // We'll need a reference to our graphics device interface
        private GraphicsDevice device;

        // Manager in charge of loading content
        private ContentManager content;

        // Our renderer
        private Renderer renderer;

        // Current Screen Resolution
        private Resolution resolution;

        // Our delta time accross all threads
        private float dt;

        // Player Controller Interface
        private PlayerController playerControl;

        // Keyboard controller Interface
        private KeyboardController keyboardControl;

        // Gamepad Controller Interface
        private GamepadController gamepadControl;

        // Menu Controller Interface
        private IMenuController menuController;

        // Current Perspective
        private Perspective currentPerspective;

        // This is true when the game has been shutdown
        private bool shuttingDown;

        // Our random object
        private Random random;

        // A list of automatically invoked updaters
        private List<AutoUpdater> updaters;

        /// <summary>
        /// Initializes the Application, including devices & graphics
        /// </summary>
        /// <param name="device">Our graphics device interface</param>
        /// <param name="content">Our content loader</param>
        /// <param name="width">Screen width in pixels</param>
        /// <param name="height">Screen height in pixels</param>
        /// <param name="editorMode">True if we're starting up in the editor</param>
        public void Initialize(GraphicsDevice device, ContentManager content,
            int width, int height, bool editorMode, float dt)
        {
            // These fields are set on the singleton while the assembly and renderer fields below
            // are set on this object, so Initialize must be called through Instance for all state
            // to land on one object.
            Instance.editorMode = editorMode;

            Instance.device = device;
            Instance.content = content;
            Instance.resolution = new Resolution(width, height);
            // DT stays at this value; RunUpdaters passes it unchanged rather than a measured frame
            // time.
            Instance.dt = dt;

            // Get our assemblies
            foundationAssembly = Assembly.GetExecutingAssembly();
            // GetCallingAssembly returns the assembly of the method that called Initialize, so
            // Initialize must be called directly from engine code for that assembly to be
            // searched.
            engineAssembly = Assembly.GetCallingAssembly();

            // Our assembly list for type lookups
            assemblies = new List<Assembly>();
            // List order sets lookup precedence in Instantiate: foundation first, then engine,
            // then any script assembly.
            assemblies.Add(foundationAssembly);
            assemblies.Add(engineAssembly);

            // Turn off culling, to make our two triangle quads visible
            device.RenderState.DepthBufferWriteEnable = false;
            // With depth testing off, draw order alone decides which quad appears on top.
            device.RenderState.DepthBufferEnable = false;

            // With culling off, a quad shows whichever way its triangles are wound.
            device.RenderState.CullMode = CullMode.None;

            // Create our renderer
            renderer = new Renderer(device);

            // Init Audio mgr
            AudioMgr.Instance.Initialize();

            // Initalize the global random object
            random = new Random();
        }

        /// <summary>
        /// Loads in a script assembly
        /// </summary>
        /// <param name="assemblyPath">Relative path to the assembly</param>
        public void LoadScriptAssembly(string assemblyPath)
        {
            // Load from file system
            scriptAssembly = Assembly.LoadFile(Path.GetFullPath(assemblyPath));

            // Add to available assemblies
            assemblies.Add(scriptAssembly);
        }

        /// <summary>
        /// Invokes the appropriate startup
        /// </summary>
        public void StartGame()
        {
            // This default is used when there is no script assembly or none of its types
            // implements IStartup.
            IStartup startup = new DefaultStartup();

            // If we have a script assembly, we'll want to find the right class
            // to use as our startup
            if(scriptAssembly != null)
            {
                // Iterate through all of the types we've got in our script asm
                foreach(Type type in scriptAssembly.GetTypes())
                {
                    // The first matching type in GetTypes order wins; any later IStartup types are
                    // ignored.
                    bool found = false;

                    // Now check to see if a particular type implements our
                    // IStartup interface
                    foreach(Type inter in type.GetInterfaces())
                    {
                        // GetInterfaces also lists interfaces inherited from base types, so
                        // indirect implementers match.
                        if(inter == typeof(IStartup))
                        {
                            found = true;
                            break;
                        }
                    }

                    // The matching type needs a public parameterless constructor; an abstract
                    // one is passed over for its concrete subclass.
                    if(found && !type.IsAbstract)
                    {
                        // We've got a type that implements IStartup, so 
                        // let's use it! First, get our constructor
                        ConstructorInfo constructor = 
                            type.GetConstructor(Type.EmptyTypes);

                        // Invoke the constructor
                        startup = 
                            (IStartup)constructor.Invoke(null);

                        break;
                    }
                }
            }

            // run the game!
            startup.RunGame();
        }

        /// <summary>
        /// Invokes the LoadContent() method on all of our active assebmlies
        /// </summary>
        public void LoadContent()
        {
            // Only assemblies already in the list are scanned, so a script assembly must be loaded
            // before this call for its loaders to run.
            foreach(Assembly asm in Instance.Assemblies)
            {
                foreach (Type type in asm.GetTypes())
                {
                    // Determine if we have an autoloader tag on this class
                    bool found = false;


                    // Passing false means the attribute must sit on the class itself; one
                    // inherited from a base class is not seen.
                    foreach (object o in type.GetCustomAttributes(false))
                    {
                        if (o is AutoContentLoader)
                        {
                            found = true;
                            break;
                        }
                    }

                    // Invoke the LoadContent method of the class, if found
                    if (found)
                    {
                        // Invoked with no target and no arguments, so the method must be public,
                        // static and parameterless, and must not be overloaded.
                        MethodInfo m = type.GetMethod("LoadContent");

                        m.Invoke(null, new object[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Initializes all AutoUpdaters
        /// </summary>
        public void LoadUpdaters()
        {
            // Rebuilt on every call, so calling again replaces all existing updater instances with
            // new ones.
            updaters = new List<AutoUpdater>();

            foreach(Assembly asm in Instance.Assemblies)
            {
                foreach(Type type in asm.GetTypes())
                {
                    // IsSubclassOf excludes AutoUpdater itself; each concrete subclass needs a
                    // public parameterless constructor.
                    if(!type.IsAbstract && 
                        type.IsSubclassOf(typeof(AutoUpdater)))
                    {
                        // Load this auto updater
                        ConstructorInfo constructor = 
                            type.GetConstructor(Type.EmptyTypes);

                        updaters.Add(constructor.Invoke(null) as AutoUpdater);
                    }
                }
            }
        }

        /// <summary>
        /// Invokes all AutoUpdaters, simulating DT
        /// </summary>
        public void RunUpdaters()
        {
            // LoadUpdaters must run first, since the list is only created there.
            foreach(AutoUpdater updater in updaters)
            {
                updater.Update(DT);
            }
        }

        /// <summary>
        /// Loads the indiciated content
        /// </summary>
        /// <typeparam name="T">The type of content</typeparam>
        /// <param name="name">The name of the content</param>
        /// <returns>The loaded content</returns>
        public T LoadContent<T>(string name)
        {
            return content.Load<T>(name);
        }

        /// <summary>
        /// Instantiates a type by name
        /// </summary>
        /// <param name="fullNameType">The type name</param>
        /// <returns>The type instance</returns>
        public object Instantiate(string fullNameType, object[] parameters)
        {
            // Go through each assembly until we find it
            foreach (Assembly asm in Assemblies)
            {
                // Passing false makes GetType return null instead of throwing, so the search moves
                // on to the next assembly.
                Type type = asm.GetType(fullNameType, false);

                if (type != null)
                {
                    // Create the constructor
                    Type[] parameterTypes = Type.EmptyTypes;

                    // Fill out the parameters, if provided
                    if (parameters != null && parameters.Length > 0)
                    {
                        // Constructor lookup uses the runtime types of the arguments, so a null
                        // argument throws here. Null or empty parameters select the parameterless
                        // constructor.
                        parameterTypes = new Type[parameters.Length];
                        for (int i = 0; i < parameters.Length; i++)
                            parameterTypes[i] = parameters[i].GetType();
                    }

                    // Get the constructor
                    ConstructorInfo constructor = type.GetConstructor(
                        parameterTypes);

                    return constructor.Invoke(parameters);
                }
            }

            // We couldn't find it, so return null.
            return null;
        }

        /// <summary>
        /// Shuts the entire game down
        /// </summary>
        public void Shutdown()
        {
            // Save checkpoint progress
            CheckpointRepository.Instance.OnQuit();

            // The flag is set only after OnQuit returns, so if saving throws the game is not
            // marked as shutting down.
            shuttingDown = true;
        }

        public GraphicsDevice Graphics
        {
            get { return device; }
        }

        public Resolution Resolution
        {
            get { return resolution; }
        }

        /// <summary>
        /// Forces a change in resolution aspect
        /// </summary>
        /// <param name="width">Screen width in pixels</param>
        /// <param name="height">Screen height in pixels</param>
        public void Resize(int width, int height)
        {
            // Only the stored resolution changes; the graphics device is not touched.
            resolution = new Resolution(width, height);
        }

        /// <summary>
        /// True if running in editor mode
        /// </summary>
        public bool EditorMode
        {
            get { return editorMode; }
        }

        /// <summary>
        /// This simulation's delta time
        /// </summary>
        public float DT
        {
            get { return dt; }
        }

        /// <summary>
        /// The global renderer
        /// </summary>
        public Renderer Renderer
        {
            get { return renderer; }
        }

        public PlayerController PlayerControl
        {
            get { return playerControl; }
            set { playerControl = value; }
        }

        public KeyboardController KeyboardControl
        {
            get { return keyboardControl; }
            set { keyboardControl = value; }
        }

        public GamepadController GamepadControl
        {
            get { return gamepadControl; }
            set { gamepadControl = value; }
        }

        public IMenuController MenuControl
        {
            get { return menuController; }
            set { menuController = value; }
        }

        // Singleton
        private static ApplicationMgr instance;
        public static ApplicationMgr Instance
        {
            get
            {
                // Created lazily on first access, but nothing is usable until Initialize has run.
                if (instance == null)
                {
                    instance = new ApplicationMgr();
                }

                return instance;
            }
        }

        /// <summary>
        /// Set or Get the current perspective
        /// </summary>
        public Perspective CurrentPerspective
        {
            get { return currentPerspective; }
            set { currentPerspective = value; }
        }

        /// <summary>
        /// Returns true if the game has been shut down
        /// </summary>
        public bool ShuttingDown
        {
            get { return shuttingDown; }
        }

        /// <summary>
        /// The global randomizer
        /// </summary>
        public Random Random
        {
            get { return random; }
        }

        public IEnumerable<Assembly> Assemblies
        {
            // Yields the internal list itself, in precedence order, so later loads show up in it.
            get { return assemblies; }
        }
    }
}
