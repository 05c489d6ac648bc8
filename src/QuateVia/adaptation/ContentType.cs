/*
 * Content granularity levels, from letters up to sentences, with 0 meaning undefined.
 */
namespace QuateVia.adaptation
{
    public enum ContentType : int
    {
        Undefined = 0,
        
        Letters = 1,
        Syllables = 2,
        Words = 3,
        Sentences = 4
    }
}
