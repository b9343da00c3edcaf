namespace GameOfDeath
{
    using System.Collections.Generic;
    using SimpleEngine;

    /// <summary>
    /// GDGameDef Class
    /// 
    /// The game being played in a brush reactor defines its own rules.
    /// This class is the base for all game definitions: a rebuildable
    /// reactivity engine without presets.
    /// 
    /// This class is the gamedef interface for brushModel
    /// 
    /// </summary>
	public class GDGameDef
	{
		#region Member attributes
      
        private int numThreads = 1;                                         // Number of threads

        public int numRules = 0;

        /// <summary>
        /// This is a fixed capacity of 50, and AddRule refuses to add rules beyond it.
        /// </summary>
        public Rule[] rules = new Rule[50];
        public string[] rulesOrder = new string[0];
        private Dictionary<string, Rule> rulesDictionary = new Dictionary<string, Rule>();

        // Needed to be here because it uses internal variables and would probably be cumbersome if left in downstream rulesets with their own patterns for active cells
        public RuleIsCellActive isCellActiveDelegate;                       // Determines if a particular cell should be "live/active" overrideable while calculating reactions.
        public RuleApplier applyRulesDelegate;                              // Called once per brushreactor update cycle - assigns rule changemarkers.

		#endregion Member attributes

        #region Constructor methods

        /// <summary>
        /// GDGameDef Constructor
        /// 
        /// Constructor.
        /// </summary>
        public GDGameDef()
        {            
            // The default activity test treats any cell with a nonzero colour as active.
            isCellActiveDelegate = new RuleIsCellActive(IsCellActive);
        }
		#endregion Constructor methods

        #region Operators

        #endregion Operators

        #region Public properties

        /// <summary>
        /// Threads Property
        /// 
        /// Sets/returns the number of threads to use for parallel processing.  
        /// </summary>
        public virtual int Threads
        {
            get { return numThreads; }
            set 
            {
                numThreads = value;                
            }
        }

        #endregion Public properties

        #region Public methods
        
        /// <summary>
        /// IsCellActive
        /// </summary>
        /// <param name="gameBoard"></param>
        /// <param name="i"></param>
        /// <param name="j"></param>
        /// <param name="k"></param>
        /// <returns>
        /// True if cell is a valid, living cell.
        /// </returns>
        public static bool IsCellActive(GDCell[][][] gameBoard, int i, int j, int k)
        {
            if (gameBoard[i][j][k].voxel.color == 0) { return false; }
            return true;
        }

        public virtual void ConstructCellData(GDCell cell)
        {
          // Intentionally Blank
        }

        public virtual void ClearRules()
        {
            rulesOrder = new string[0];
            numRules = 0;
            // The rules array is not cleared here, so its slots keep their old delegates until
            // SortRules overwrites them.
            rulesDictionary = new Dictionary<string, Rule>();
        }

        public virtual void AddRule(string name, Rule rule)
        {
            if (numRules >= 50)
            {
                SECore.ErrorMessage("WARNING: Game has too many rules.  " + 50 + " is the max.  Extras ignored.");
                return;
            }

            // If a name is already present, the first rule added under it is kept and later ones
            // with the same name are ignored.
            if (!rulesDictionary.ContainsKey(name))
            {
                rulesDictionary[name] = rule;
            }

            SortRules();
        }

        public virtual void SortRules()
        {
            // When an order is given, only rules whose names appear in it run, in that order.
            // Otherwise the rules run in dictionary enumeration order, which is not guaranteed.
            if (rulesOrder.Length > 0)
            {
                numRules = 0;
                foreach (string name in rulesOrder)
                {
                    if (rulesDictionary.ContainsKey(name))
                    {
                        rules[numRules] = rulesDictionary[name];
                        numRules++;
                    }
                }
            }
            else
            {
                numRules = 0;
                foreach (Rule rule in rulesDictionary.Values)
                {
                    rules[numRules] = rule;
                    numRules++;
                }
            }
        }

        public virtual void LoadGame(string name)
        {
          // Intentionally Blank
        }

        protected virtual void ValidateGame()
        {
          // Intentionally Blank
        }
      
        #endregion Public methods        
    }
}
