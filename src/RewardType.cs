/*
 * Three reward kinds, eCHAIN, eCOMBO and eTIME, in that order.
 */
namespace PrismaticXNA
{
    enum RewardType
    {
        eCHAIN,
        eCOMBO,
        eTIME
    }
}
