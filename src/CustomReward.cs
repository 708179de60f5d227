using Newtonsoft.Json.Linq;

/// <summary>
/// A custom channel-point reward as the API lists it.
/// </summary>
public class CustomReward
{
    public string Id { get; set; }
    public string Name { get; set; }
    public int Cost { get; set; }
    public bool UserInput { get; set; }

    internal CustomReward(JToken reward)
    {
        Id = (string)reward["id"];
        Name = (string)reward["title"];
        Cost = (int)reward["cost"];
        UserInput = (bool)reward["is_user_input_required"];
    }
}

