/*
 * Declares bundle version and generation values; each member's number comes from its position,
 * counting from zero.
 */
namespace EasyARBundleTool
{
    public enum BundleVersion
    {
        Ver1_0_0,
        Ver2_0_0,
        Ver2_1_0,
        Ver2_1_1,
        Ver2_1_2,
        Ver2_1_3,
        Ver2_1_4,
        Ver2_1_5,
        Ver2_1_6,
        Ver2_1_7,
        Ver2_1_8,
        Ver2_1_9,
    }
    public enum BundleGeneration
    {
        Gen_0,
        Gen_1,
    }
}
