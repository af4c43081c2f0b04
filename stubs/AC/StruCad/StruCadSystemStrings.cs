// Stand-in for the maker's shared strings (AC.Shared.StruCad.StruCadSystemStrings).
namespace AC.Shared.StruCad
{
    public static class StruCadSystemStrings
    {
        /// <summary>Name of the review file type in file dialogs.</summary>
        public static string StruWalkerFileCaption { get { return "BIMReview file"; } }
    }
}
