/*
 * Contract for a key-value settings store whose values are stored serialized, implemented by
 * SettingsRepository.
 */
namespace BradaRio.Shared.Database;

public interface ISettingsRepository
{
    T GetSetting<T>(string key, T? defaultValue = default);
    object? GetSetting(string key);
    void SetSetting<T>(string key, T value);
    void DeleteSetting(string key);
    string[] GetKeys();
}
