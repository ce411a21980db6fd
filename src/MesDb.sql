-- MES数据库表（SQLite），服务首次打开数据库时创建
CREATE TABLE IF NOT EXISTS MIS_MOBY (
    OpName TEXT PRIMARY KEY,
    WorkStartIn TEXT, WorkStart TEXT, WorkStartOut TEXT,
    EngineTypeID TEXT, EngineType TEXT, EngineID TEXT, OrderForm TEXT, PartPallet_Code TEXT,
    EngineTypeID_MES TEXT, EngineType_MES TEXT, EngineID_MES TEXT, OrderForm_MES TEXT
);
CREATE TABLE IF NOT EXISTS MIS_WorkOrder (
    OrderForm TEXT PRIMARY KEY,
    EngineTypeID INTEGER, EngineType TEXT,
    PlanCount INTEGER, LoadCount INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS MIS_WorkOrderOp (
    OrderForm TEXT, OpName TEXT, FinishCount INTEGER NOT NULL DEFAULT 0,
    PRIMARY KEY (OrderForm, OpName)
);
CREATE TABLE IF NOT EXISTS MIS_Material (
    OpName TEXT, MaterialsType INTEGER, MaterialsCode TEXT
);
CREATE TABLE IF NOT EXISTS MIS_MaterialRecord (
    OpName TEXT, EngineID TEXT, MaterialsType INTEGER, MaterialsCode TEXT, DtIndex INTEGER
);
CREATE TABLE IF NOT EXISTS MIS_Process (
    OpName TEXT, EngineType TEXT, StepNo INTEGER, StepName TEXT, PicPath TEXT
);
CREATE TABLE IF NOT EXISTS MIS_QualityData (
    DtIndex INTEGER PRIMARY KEY AUTOINCREMENT,
    OpName TEXT, EngineID TEXT, EngineType TEXT, OrderForm TEXT,
    TagID TEXT, TagValue TEXT, MesReadFlag INTEGER,
    QualityData TEXT, WorkStartIn TEXT, ReadTime TEXT
);
CREATE TABLE IF NOT EXISTS MIS_Alarm (
    OpName TEXT, TagName TEXT, TagValue TEXT, IsReset INTEGER NOT NULL DEFAULT 0
);
CREATE TABLE IF NOT EXISTS MIS_MesLog (
    OpName TEXT, LogType TEXT, Content TEXT, LogTime TEXT
);
