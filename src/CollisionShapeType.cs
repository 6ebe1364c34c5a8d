public enum CollisionShapeType {
	ParametricBox,			//AABB parallel with local space
	ParametricCrossSection,	//XY
	ParametricSphere,		//ignore Z
	/// <summary>
	/// NumShapeTypes counts the shapes, so it must stay last.
	/// </summary>
	NumShapeTypes
};
