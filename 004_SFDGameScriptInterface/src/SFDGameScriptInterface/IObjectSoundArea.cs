/*
 * Abstract sound-area object that adds, to the members of IObject, the choice of ambient sound,
 * its volume, a fade-in distance and time, and an object to follow; AmbientSounds gives an array
 * of sound names.
 */
namespace SFDGameScriptInterface
{
    public abstract class IObjectSoundArea : IObject
    {
        public abstract string[] AmbientSounds { get; }

        public abstract string GetAmbientSound();

        public abstract void SetAmbientSound(string value);

        public abstract float GetVolume();

        public abstract void SetVolume(float value);

        public abstract int GetFadeInDistance();

        public abstract void SetFadeInDistance(int value);

        public abstract int GetFadeInTime();

        public abstract void SetFadeInTime(int value);

        public abstract IObject GetFollowObject();

        public abstract void SetFollowObject(IObject followObject);
    }
}
