/*
 * Describes a lookup step in the form, identified by a foreign key number and naming the target
 * table and foreign field, and lazily creates one controller for it.
 */
namespace Velvizo.ModelerEngine.Designers.DataEntry
{
    public sealed class LookupEntry : IEntryStep
    {   
        public int FKNbr                     { get; set; }
        public string Name                   { get; set; }
        
        public string Type
        {
            get
            {
                return DataEntryEngine.LOOKUP;
            }
        }
        
        public long TableToId                { get; set; } 
        public string TableToName            { get; set; }
        public int ForeignFieldNbr           { get; set; }
        
        private IEntryStepController _controller;

        /// <summary>
        /// The first context passed creates the controller, and later calls return that same
        /// instance unchanged.
        /// </summary>
        public IEntryStepController GetController(DataEntryContext context)
        {
            if (_controller == null)
            {
                _controller = new LookupEntryController(context, this);
            }
            return _controller;
        }
    }
}
