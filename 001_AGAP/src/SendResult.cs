/*
 * Lists three send outcomes: stored, transmitted or failed.
 */
namespace AGAP
{
    public enum SendResult { STORED, TRANSMITTED, FAILED }
}
