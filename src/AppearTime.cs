/*
 * Defines a weekly time window, from a day, hour and minute to a day, hour and minute, and tests a
 * DateTime against it by converting times to minutes since midnight.
 */
using UnityEngine;

[System.Serializable]
public class AppearTime {

    public System.DayOfWeek m_fromDay;
    public int m_fromHour;
    public int m_fromMins;

    public System.DayOfWeek m_toDay;
    public int m_toHour;
    public int m_toMins;

    public AppearTime() {

    }

    public int GetExtraDay() {
        // Only the hours are compared. For example, 22:00 to 02:00 gives 1, because the window
        // ends on the following day.
        if (m_toHour < m_fromHour) {
            return 1; //Extra 1 day
        } else {
            return 0;
        }
    }

    public bool IsWithinTime(System.DateTime now) {
        bool isFromDateCorrect = false;
        bool isToDateCorrect = false;
        int nowTime = now.Hour * 60 + now.Minute;
        int fromTime = m_fromHour * 60 + m_fromMins;
        int toTime = m_toHour * 60 + m_toMins;

        //Different days
        if (m_fromDay != m_toDay) {
            if (now.DayOfWeek == m_fromDay && nowTime >= fromTime) {
                isFromDateCorrect = true;
            }

            if (now.DayOfWeek == m_toDay && nowTime <= toTime) {
                isToDateCorrect = true;
            }
        }
        //Same day
        else {
            // On a single day, both ends of the window are inclusive.
            if (now.DayOfWeek == m_fromDay && nowTime >= fromTime && nowTime <= toTime) {
                isFromDateCorrect = true;
                isToDateCorrect = true;
            }
        }

        return isFromDateCorrect || isToDateCorrect;
    }
}
