/*
 * Keeps the buffs applied to one GameObject, ticks their durations every frame, and drops the ones
 * flagged for removal. It also sums each stat across all current buffs for other components to
 * read. _list is created in Awake, so AddBuff depends on Awake having run. Health and shield
 * totals are spread per second of each buff's Duration; the other stats are plain sums.
 */
using System.Collections.Generic;
using UnityEngine;

public class BuffList : MonoBehaviour
{
    /// <summary>
    /// In the order the buffs were added. BuffBase.Apply is what fills it.
    /// </summary>
    public List<BuffBase> _list;

    // Use this for initialization
    void Awake()
    {
        _list = new List<BuffBase>();
    }

    void Start()
    {
        
    }

    public void AddBuff(BuffBase buff)
    {
        _list.Add(buff);
    }

    /// <summary>
    /// Works in two passes: every buff ticks first, and then flagged buffs are removed. The removal
    /// pass uses an index loop, because removing inside a foreach over the same list throws. The
    /// index only advances when nothing was removed, so the element that shifts into slot i is
    /// checked next.
    /// </summary>
    void updateBuffs()
    {
        if (_list == null)
        {
            return;
        }

        foreach (BuffBase b in _list)
        {
            b.UpdateDuration();
        }

        int i = 0;
        while (i < _list.Count)
        {
            if (_list[i].WillRemove == true)
            {
                // Clears the buff's references before it leaves the list.
                _list[i].Destructor();
                _list.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

    void Update()
    {
        updateBuffs();
    }

    /// <summary>
    /// One line per buff in list order, each followed by a newline. An empty list gives "".
    /// </summary>
    public string GetBuffsString()
    {
        string ret = "";
        foreach (BuffBase b in _list)
        {
            ret += b.DisplayText + "\n";
        }
        return ret;
    }

    /// <summary>
    /// Returns the first match in add order, or null when no buff has that name.
    /// </summary>
    public BuffBase GetBuffWithGenericName(string name)
    {
        foreach (BuffBase b in _list)
        {
            if (b.GenericName == name)
            {
                return b;
            }
        }
        return null;
    }

    /// <summary>
    /// Example: a buff with Health() 30 and Duration 2 adds 15.
    /// </summary>
    public float TotalHealth()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                // Health and shield are divided by Duration, giving an amount per second; a
                // permanent buff (Duration zero or less) adds none.
                ret += (b.Duration > 0 ? b.Health() / b.Duration : 0);
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }

    public float TotalShield()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                ret += (b.Duration > 0 ? b.Shield() / b.Duration : 0);
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }

    /// <summary>
    /// Added as they are, with no duration scaling. The buff from AbsorbEnergy, for example, adds
    /// -0.5 to TotalCooldown while it is present.
    /// </summary>
    public float TotalDamage()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                ret += (b.Damage());
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }

    public float TotalCooldown()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                ret += (b.Cooldown());
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }

    public float TotalFireRate()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                ret += (b.FireRate());
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }

    public float TotalBulletSpeed()
    {
        float ret = 0;
        foreach (BuffBase b in _list)
        {
            if (b != null)
            {
                ret += (b.BulletSpeed());
            }
            else
            {
                _list.Remove(b);
            }
        }
        return ret;
    }
}
