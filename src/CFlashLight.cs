/*
 * Places a scene light and a model together as a flashlight that follows a given position and
 * rotation each frame. The constructor looks up an optional named light, creates the model, and
 * stores a fixed local offset for each as a translation matrix. Update builds one world matrix
 * from the position and look direction and applies it to both. Release removes the model from the
 * scene, and the null checks in Update then skip both parts.
 */
using Microsoft.Xna.Framework;

using Engine;
using Engine.Graphics;
using Engine.Graphics.API;

namespace Monastery2
{
  public class CFlashLight
  {
    private Engine.Graphics.ILight mLight;
    private Matrix mLightTransform;
    private Vector3 mDirection;
    private float mRadius;
    private IModel mModel;
    private Matrix mModelTransform;
    public bool PointingDown { get; set; }

    #region Methods

    public CFlashLight(string lightName, string modelName, TVector3 modelPosition, TVector3 lightPosition)
    {
      if (!string.IsNullOrEmpty(lightName))
      {
        mLight = SceneManager.GetLight(lightName);
      }
      mDirection = Vector3.UnitZ;
      mLightTransform = Matrix.CreateTranslation(lightPosition.ToXnaVector3());
      // The radius is read once here, so it stays 0 when no light name was given or the lookup
      // returned null.
      mRadius = mLight != null ? mLight.Radius : 0.0f;

      mModel = SceneManager.CreateModel(modelName);
      mModelTransform = Matrix.CreateTranslation(modelPosition.ToXnaVector3());

      PointingDown = false;
    }

    public void Release()
    {
      mLight = null;

      if (mModel != null)
      {
        SceneManager.RemoveModel(mModel);
      }
      mModel = null;
    }

    #endregion

    #region Properties

    public float Radius
    {
      get { return mRadius; }
    }

    #endregion

    public void Update(TTime elapsed, TVector3 position, TAngle3 rotation)
    {
      Vector3 pos = position.ToXnaVector3();

      TAngle3 rot = rotation;
      if (PointingDown)
      {
        // Only the pitch is replaced, with 30 degrees, so yaw still follows the given rotation.
        rot.Pitch = new TAngle(30.0f, TAngle.EUnits.Degrees);
      }

      Vector3 dir = rot.LookAtVector.ToXnaVector3();

      mDirection = dir;
      Matrix world = Matrix.CreateWorld(pos, dir, Vector3.UnitY);

      if (mLight != null)
      {
        // The offset is multiplied first, so it is applied in the flashlight's local space before
        // the world placement; the model uses the same order below.
        mLight.Transform = mLightTransform * world;
      }

      if (mModel != null)
      {
        mModel.Transform = mModelTransform * world;
        mModel.ApplyTransforms();
      }
    }

    public void HideModel()
    {
      if (mModel != null)
      {
        mModel.Visible = false;
      }
    }
  }
}
