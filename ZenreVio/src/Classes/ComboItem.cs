/*
 * A plain Id and Name pair, built with the empty constructor and filled through its settable
 * properties.
 */
namespace ZenreVio.Classes
{
    public class ComboItem
    {
        #region Private Variables

        #endregion
        #region Public Properties
        public int Id { get; set; }
        public string Name { get; set; } 
        #endregion

        #region Constructors
        public ComboItem() { }

        #endregion

        #region Public Methods


        #endregion
    }
}
