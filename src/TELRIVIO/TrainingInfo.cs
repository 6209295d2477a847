/*
 * Reads training ticket ids, ticket experience and level-up gold prices from one table. The four
 * TicketType values map by position onto the Ticket and Exp arrays, so both arrays need at least
 * four elements in matching order.
 */
using UnityEngine;
using System;

using LitJson;

namespace TELRIVIO
{
    public class TrainingInfo:BaseJsonIO<TrainingInfo>
    {
        private static readonly string FILE_NAME = "TrainingInfo";
        private static readonly string KEY_TICKET = "Ticket";
        private static readonly string KEY_EXP = "Exp";
        private static readonly string KEY_LEVEL_UP_PRICE = "LevelUpPriceCount";
        // kind of ticket
        public enum TicketType
        {
            ticket1,
            ticket2,
            ticket3,
            ticket4
        }

        public TrainingInfo()
        {
            Load(FILE_NAME);
        }

        public int GetTicketId(TicketType type)
        {
            JsonData ticket = data.GetField(KEY_TICKET);
            // ticket1 to ticket4 select elements 0 to 3. The default branch is reached only by a
            // value outside the enum, such as a cast integer, and returns 0.
            switch (type)
            {
                case TicketType.ticket1:
                    return (int)ticket[0];

                case TicketType.ticket2:
                    return (int)ticket[1];
                
                case TicketType.ticket3:
                    return (int)ticket[2];
                
                case TicketType.ticket4:
                    return (int)ticket[3];
                
                default:
                    Debug.Log("Thero no type like that");
                    return 0;
            }
        }

        public int GetTicketExp(TicketType type)
        {
            JsonData exp = data.GetField(KEY_EXP);
            switch (type)
            {
                case TicketType.ticket1:
                    return (int)exp[0];
                
                case TicketType.ticket2:
                    return (int)exp[1];
                
                case TicketType.ticket3:
                    return (int)exp[2];
                
                case TicketType.ticket4:
                    return (int)exp[3];

                default:
                    Debug.Log("Thero no type like that");
                    return 0;
            }
        }

        /// <summary>
        /// The price array is indexed by the current level, so a center at level 2 reads element 2
        /// as the price of its next level. At a level equal to the array length it logs and returns
        /// 0, e.g. 5 elements allow levels 0 to 4.
        /// </summary>
        public int GetRequiredGold(int currentLevel)
        {
            // requiredGold를 받았다는것은 목표level의 requiredGold임.
            if (currentLevel >= data.GetField(KEY_LEVEL_UP_PRICE).Count)
            {
                Debug.Log("Can't Level up training Center: Max!");
                return 0;
            }
            return (int)data.GetField(KEY_LEVEL_UP_PRICE)[currentLevel];
        }
    }
}
