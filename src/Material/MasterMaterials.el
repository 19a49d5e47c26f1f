Group,Type,Index,Name,Conductivity,NonBridgeWidth,NonBridgeHeight,Thickness,Density,ThermalResistance,BridgeName,BridgeWidth,BridgeConductivity,BridgeResistance,SpecificHeatCapacity
Masonry,Brick,1,Brick outer leaf,0.77,,,102.5,1700,,,,,,800
Masonry,Block,2,Dense concrete block,1.13,440,215,100,2000,,Mortar,10,0.88,,1000
Masonry,Block,3,Aerated concrete block,0.15,440,215,100,600,,Mortar,10,0.88,,1000
Insulation,Insulation,4,Mineral wool batt,0.035,,,100,30,,,,,,1030
Insulation,Insulation,5,Glass wool roll,0.040,,,100,12,,,,,,1030
Insulation,Insulation,6,PIR board,0.022,,,100,30,,,,,,1400
Insulation,Insulation,7,PUR board,0.025,,,100,30,,,,,,1400
Boards,Lining,8,Plasterboard,0.21,,,12.5,700,,,,,,1000
Timber,Timber,9,Softwood timber,0.13,,,50,500,,,,,,1600
Concrete,Concrete,10,Dense concrete,2.0,,,150,2400,,,,,,1000
Screeds,Floor,11,Sand cement screed,1.15,,,65,1800,,,,,,1000
Air,Air,12,Unventilated air cavity,,,,50,,0.18,,,,,
