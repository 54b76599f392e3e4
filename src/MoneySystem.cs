using UnityEngine;

// Деньги в банке чаевых. Выплаты за напитки приходят через Add.
public class MoneySystem : MonoBehaviour
{
    public static MoneySystem Instance { get; private set; }

    public int MoneyInt { get; private set; }

    void Awake()
    {
        Instance = this;
    }

    public void Add(float amount)
    {
        // Округляется так же, как выплата в ServePayResult.ShortReport.
        int coins = Mathf.RoundToInt(amount);
        MoneyInt += coins;
        Debug.Log($"[MoneySystem] +{coins}, в банке: {MoneyInt}");
    }
}
